/*
 * These tests open windows and run zones through the world scene's UI and check what that UI
 * shows. Each one starts a world session, acts on the game panel, by its buttons, the M key or the
 * console, and reads child objects found by path. Tests that change the hero's shared description
 * restore it in a finally block. Tests that move to another zone clear the world in a finally
 * block.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TaskItemTests;

namespace Game.Tests
{
    /// <summary>The hero's bio window, the minimap's fog of war and the zone map as the world
    /// scene joins them.</summary>
    public class BioMapTests
    {
        private static string TextOf(Component root, string path)
        {
            // The path is relative to root, and a child missing at that path makes the lookup
            // throw.
            return root.transform.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void AHerosBioButtonInTheInventoryShowsHerBioAndClosingReturnsToTheInventory()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var panel = SceneObj<GamePanel>.SceneInstance;
                var anna = R.game.world.squad.Heroes[0].Description;
                var perk = ScriptableObject.CreateInstance<Perk>();
                perk.name = "Chill";
                // Anna's description is shared by later sessions, so the perk and run speed set
                // here are put back in the finally block.
                Members.Set(anna, "perks", new[] { perk });
                anna.RunSpeedValue = CharacterStatValue.High;
                try
                {
                    panel.InventoryButton.onClick.Invoke();
                    Frames(200, () => panel.CurrentWindow != null);
                    // The inventory shows an icon for each hero, and this picks Anna's, skipping
                    // icons with no character.
                    var icon = panel.inventoryWindow.GetComponentsInChildren<CharacterIconInventory>().Single(i => i.CurrentCharacter?.Entity.Description == anna);
                    icon.transform.Find("Panel/Bio").GetComponent<Button>().onClick.Invoke();
                    Frames(200, () => panel.CurrentWindow == panel.bioWindow);

                    var bio = panel.bioWindow;
                    Assert.Same(bio, panel.CurrentWindow);
                    Assert.False(panel.inventoryWindow.gameObject.activeSelf);
                    // While the bio is open, the game's scheduler is stopped.
                    Assert.True(R.game.scheduler.IsStopped());
                    Assert.Equal(anna.Description, TextOf(bio, "BioText"));
                    Assert.Equal(LC.T("Chill_caption"), TextOf(bio, "SpecialText"));
                    Assert.Equal(LC.T("Anna_caption"), TextOf(bio, "Character/Name"));
                    // A rating's pins are read as on or off, in order, by whether each pin's On
                    // child is active.
                    bool[] Pins(string rating) => bio.transform.Find(rating + "/Pins").GetComponentsInChildren<PerkPinUI>()
                        .Select(p => p.transform.Find("On").gameObject.activeSelf).ToArray();
                    // High run speed lights all three pins, and Anna's walk rating lights two of
                    // three.
                    Assert.Equal(new[] { true, true, true }, Pins("Run"));
                    Assert.Equal(new[] { true, true, false }, Pins("Walk"));

                    bio.OnCloseButton();
                    // Closing the bio returns to the inventory window, not to the game.
                    Frames(200, () => panel.CurrentWindow == panel.inventoryWindow);
                    Assert.False(bio.gameObject.activeSelf);
                    Assert.Same(panel.inventoryWindow, panel.CurrentWindow);
                }
                finally
                {
                    Members.Set(anna, "perks", new Perk[0]);
                    anna.RunSpeedValue = CharacterStatValue.Medium;
                }
            });
        }

        [Fact]
        public void TheSessionLaysTheFogOfWarOverTheWholeBaseWithEverythingUnseen()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var map = SceneObj<GamePanel>.SceneInstance.mapWindow.GetComponentInChildren<MiniMapUI>(true);
                var mask = (Texture2D)map.transform.Find("Mask").GetComponent<RawImage>().texture;
                // The zones as they lie now, the first one moved to the origin.
                var points = R.game.world.ZoneEntities.SelectMany(z => z.Shape.shape.border.points).ToList();
                var min = new Vector2(points.Min(p => p.x), points.Min(p => p.y));
                // Both ends count, so x points from 0 to 9 give a width of 10.
                Assert.Equal(points.Max(p => p.x) - (int)min.x + 1, mask.width);
                Assert.Equal(points.Max(p => p.y) - (int)min.y + 1, mask.height);
                // The map is shifted by minus the smallest corner, so that corner lands at the
                // mask's origin.
                Assert.Equal(-min, ((RectTransform)map.transform).anchoredPosition);
                // A clear pixel marks ground not yet seen.
                Assert.Equal(Color.clear, mask.GetPixel(0, 0));
            });
        }

        /// <summary>Each zone marker of the map's zone map, as the state image shown and whether
        /// it is marked final.</summary>
        private static string[] Markers()
        {
            var zoneMap = SceneObj<GamePanel>.SceneInstance.mapWindow.GetComponentInChildren<GlobalMapUI>();
            // Each marker must show exactly one of the three state images, or Single throws, and "
            // final" is added when its Final child is active.
            return zoneMap.zoneContent.GetComponentsInChildren<ZonePointUI>().Select(p =>
                new[] { "Current", "Passed", "Unopened" }.Single(s => p.transform.Find(s).gameObject.activeSelf)
                + (p.transform.Find("Final").gameObject.activeSelf ? " final" : "")).ToArray();
        }

        [Fact]
        public void TheMapsZoneMarkersFollowTheSquadIntoTheNextZone()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    // M opens the map and a second M closes it. Five frames let each change take
                    // effect.
                    MenuTests.Tap(KeyCode.M);
                    MenuTests.Frames(5);
                    // At the start the first of three zones is current, and the last one is marked
                    // final.
                    Assert.Equal(new[] { "Current", "Unopened", "Unopened final" }, Markers());
                    MenuTests.Tap(KeyCode.M);
                    MenuTests.Frames(5);

                    var first = R.game.world.CurrentZone;
                    // The console jumps to the next zone, and the wait ends once the current zone
                    // changes.
                    DevConsoleUI.NextZone();
                    Frames(3000, () => R.game.world.CurrentZone != first);
                    // The next zone opens behind the loading screen, clicked away as at the start.
                    Assert.True(Example.WorldScene.RunUntilStarted(3000));
                    MenuTests.Tap(KeyCode.M);
                    Frames(200, () => SceneObj<GamePanel>.SceneInstance.mapWindow.gameObject.activeSelf);
                    // The zone left behind now shows as passed, and the second zone is current.
                    Assert.Equal(new[] { "Passed", "Current", "Unopened final" }, Markers());
                }
                finally
                {
                    // The world is cleared so that the zones the test moved through do not carry
                    // into later tests.
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        [Fact]
        public void InTheFinalZoneTheMapsLastMarkerIsCurrentAndAllBeforeItPassed()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    // The static FromMainMenuScene property is set through reflection before the
                    // final zone is entered.
                    typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, true);
                    var old = R.game;
                    new SetFinalZone().Action(R.game.world.CurrentZone.Blockers.First());
                    // Entering the final zone replaces R.game, so the wait ends when the reference
                    // changes.
                    Frames(300, () => !ReferenceEquals(R.game, old));
                    Assert.True(Example.WorldScene.RunUntilStarted(3000));
                    MenuTests.Tap(KeyCode.M);
                    Frames(200, () => SceneObj<GamePanel>.SceneInstance.mapWindow.gameObject.activeSelf);
                    // In the final zone, both earlier markers show passed, and the last is current
                    // and final.
                    Assert.Equal(new[] { "Passed", "Passed", "Current final" }, Markers());
                }
                finally
                {
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
