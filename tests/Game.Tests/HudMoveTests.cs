/*
 * Checks HUD pieces and movement in the running world. An effect's icon blinks and then settles,
 * and its tooltip shows and hides. With the modifiedAgent prefab switch a hero still walks to a
 * clicked spot. The compass moves after a camera turn. A click on the map centres the camera and
 * closes the map, and the map gives an explored building a group with the locker icon. A hurt
 * hero's red back blinks and then goes out. Several tests change assets or prefabs in memory and
 * restore them in finally blocks.
 */
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The HUD's icons, tooltips and compass, the map's click and the heroes' agents as the
    /// world scene joins them.</summary>
    public class HudMoveTests
    {
        [Fact]
        public void AnEffectOnTheHeroBlinksInThePanelAndItsIconShowsItsDescriptionOnHover()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                // The effect is built in code. Its private lifetime is made infinite so it does
                // not expire during the 200 frames, and its restriction list is empty.
                var effect = ScriptableObject.CreateInstance<Effect>();
                effect.name = "Chill";
                Members.Set(effect, "lifeTime", new SimpleLifeTime { Infinite = true });
                Members.Set(effect, "effectsRestrictions", new IEffectRestriction[0]);
                R.game.world.squad.Heroes.First().HandleAction(new AddEffect(effect));
                Frames(3);

                var icon = Object.FindObjectsOfType<EffectIconBigUI>().Single();
                var image = icon.GetComponentInChildren<Image>();
                // An alpha below 1 shortly after the effect arrives shows that the icon is
                // blinking. After 200 frames the alpha must rest at exactly 1.
                Assert.True(image.color.a < 1f);
                Frames(200);
                Assert.Equal(1f, image.color.a);

                var tooltip = icon.GetComponent<DescriptionToolTip>();
                // Enter and exit are called directly with a bare event instead of moving the
                // mouse. The popup is found by its text matching the effect's full description.
                tooltip.OnPointerEnter(new PointerEventData(null));
                Frames(1);
                var popup = SceneObj<GamePanel>.SceneInstance.GetComponentsInChildren<Text>().Single(t => t.text == effect.FullDescription);
                tooltip.OnPointerExit(new PointerEventData(null));
                Assert.False(popup.gameObject.activeInHierarchy);
            });
        }

        [Fact]
        public void AHeroSelectedWithAnEffectShowsItsIconWithoutABlink()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                // The effect goes to the second hero while the first is selected. One frame after
                // switching to that hero, its icon already shows at full alpha.
                R.game.world.squad.Heroes[1].HandleAction(new AddEffect(Resources.Load<Effect>("World/Chill")));
                Frames(3);
                Tap(KeyCode.Alpha2);
                Frames(1);
                var icon = Object.FindObjectsOfType<EffectIconBigUI>().Single();
                Assert.Equal(1f, icon.GetComponentInChildren<Image>().color.a);
            });
        }

        /// <summary>The hero prefab's modifiedAgent switch gives the heroes the hand-steered agent,
        /// which walks a clicked hero there too.</summary>
        [Fact]
        public void WithTheModifiedAgentAClickedHeroStillWalksThere()
        {
            MainThread.Run(() =>
            {
                var prefab = Resources.Load<Hero>("Prefabs/Hero");
                // This changes the loaded prefab in memory before the world spawns heroes from it.
                // The finally block turns the switch back off so later worlds get the default
                // agent.
                Members.Set(prefab, "modifiedAgent", true);
                try
                {
                    WorldSessionTests.StartWorld();
                    Frames(10);
                    var anna = (Hero)R.game.world.squad.Heroes.First().Instance;
                    Assert.IsType<NavMeshAgentModified>(anna.Agent);
                    Vector3 target = anna.transform.position + new Vector3(2f, 0f, 0f);
                    Click(Camera.main.WorldToScreenPoint(target));
                    Frames(150);
                    Assert.True(Vector3.Distance(anna.transform.position, target) < 0.5f, anna.transform.position + " to " + target);
                    // Once the hero has arrived, the agent holds no path.
                    Assert.False(anna.Agent.hasPath);
                }
                finally
                {
                    Members.Set(prefab, "modifiedAgent", false);
                }
            });
        }

        [Fact]
        public void TheCompassMovesToTheEdgeTheTurnedCameraFaces()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var compass = Object.FindObjectOfType<CompassUI>().transform;
                // At the start the compass sits 41 pixels from the left edge, halfway up, turned
                // 90 degrees. After E turns the camera it sits 41 pixels above the bottom, halfway
                // across, at 0 degrees. On a 1920x1080 screen that is (41, 540), then (960, 41).
                Assert.Equal(new Vector3(41f, Screen.height / 2f, 0f), compass.position);
                Assert.Equal(90f, compass.eulerAngles.z, 3);

                Tap(KeyCode.E);
                Frames(60);
                Assert.Equal(new Vector3(Screen.width / 2f, 41f, 0f), compass.position);
                Assert.Equal(0f, compass.eulerAngles.z, 3);
            });
        }

        /// <summary>A click on the open map (its click trigger's listener is MoveCameraOnClick) centres the camera on the clicked spot and closes the map.</summary>
        [Fact]
        public void ClickingTheMapAtAHeroCentresTheCameraOnItAndClosesTheMap()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var panel = SceneObj<GamePanel>.SceneInstance;
                Tap(KeyCode.M);
                Frames(5);
                var map = panel.mapWindow.GetComponentInChildren<MiniMapUI>();
                var boris = R.game.world.squad.Heroes[1].Instance.transform.position;
                // The test takes Points[2] of the character direction renderer as Boris's marker.
                Vector3 onMap = map.directionCharactersRenderer.Points[2];
                // The camera must not already be over Boris, or the later check would prove
                // nothing.
                Assert.True(Vector3.Distance(InputController.ScreenCenterWorldPos, boris) > 1f);

                // The overload from ListenerTests clicks the map object at a world point,
                // converted from the map's local marker position.
                Click(map.gameObject, map.transform.TransformPoint(onMap));
                // A second click while the frame shrinks and grows is ignored.
                Click(map.gameObject, map.transform.TransformPoint(map.directionCharactersRenderer.Points[0]));
                // Centred while the frame grows back, then the map closes.
                Frames(10);
                Vector3 centre = InputController.ScreenCenterWorldPos;
                // Only x and z are compared, because the camera's centre point and the hero can
                // differ in height.
                Assert.True(new Vector2(centre.x - boris.x, centre.z - boris.z).magnitude < 0.01f, centre + " for " + boris);
                Frames(50);
                Assert.False(panel.mapWindow.gameObject.activeSelf);
                // The map pauses the scheduler while open, and it must run again once the map has
                // closed.
                Assert.False(R.game.scheduler.IsStopped());
            });
        }

        /// <summary>The one explored building holding a locker gets a group with the locker icon on the
        /// map; closing the map clears the groups.</summary>
        [Fact]
        public void TheMapGivesTheExploredBuildingWithALockerItsLockerIcon()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // Walking through the door explores the building that holds the locker.
                DoorGateTests.WalkThroughDoor();
                Frames(10);
                Tap(KeyCode.M);
                Frames(5);
                // Exactly one building group is active. Its Content holds one Image, the locker
                // icon, and the group sits under the BuildingIcons parent.
                var group = Assert.Single(Object.FindObjectsOfType<MiniMapContentBuilding>().Where(b => b.gameObject.activeSelf));
                Assert.Single(group.transform.Find("Content").GetComponentsInChildren<Image>());
                Assert.Equal("BuildingIcons", group.transform.parent.name);

                Tap(KeyCode.M);
                Frames(5);
                // Closing the map deactivates every building group.
                Assert.DoesNotContain(Object.FindObjectsOfType<MiniMapContentBuilding>(), b => b.gameObject.activeSelf);
            });
        }

        [Fact]
        public void AHurtHeroGetsADamageIconAndHerIconsRedBackBlinksUntilItGoesOut()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var anna = R.game.world.squad.Heroes.First();
                // Anna's icon on the HUD drum is found by the character it shows.
                var icon = SceneObj<GamePanel>.SceneInstance.Drum.Icons.Single(i => i.CurrentCharacter == anna.Instance);
                var redBack = icon.transform.Find("RedBack").gameObject;
                Assert.False(redBack.activeSelf);

                // Losing 10 health creates a DamageIcon and turns the red back on. It is still on
                // after 35 frames and off again after 135.
                anna.stats[StatType.Health].value -= 10;
                Frames(5);
                Assert.NotNull(Object.FindObjectOfType<DamageIcon>());
                Assert.True(redBack.activeSelf);
                Frames(30);
                Assert.True(redBack.activeSelf);
                Frames(100);
                Assert.False(redBack.activeSelf);
            });
        }
    }
}
