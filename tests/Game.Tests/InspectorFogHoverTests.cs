/*
 * Checks several things in the running world. The minimap's fog mask is cleared around each hero,
 * and the developer console lists log rows and gives an item through the cheat panel. Hovering a
 * hero or a prop highlights it and shows the prop's label and task button. The boot scene writes
 * the release and generation logs, and the menu's music slider sets the mixer volume in decibels.
 * PointAt searches a prop's bounds for a spot where hovering highlights it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The inspector values the scenes hold, the minimap's fog of war, hovering
    /// heroes and props.</summary>
    public class InspectorFogHoverTests
    {
        [Fact]
        public void TheFogClearsAroundTheHeroes()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(5);
                // The map window is closed, so true is needed to find the map while it is
                // inactive.
                var map = SceneObj<GamePanel>.SceneInstance.mapWindow.GetComponentInChildren<MiniMapUI>(true);
                var mask = (Texture2D)map.transform.Find("Mask").GetComponent<RawImage>().texture;
                Vector2 shift = ((RectTransform)map.transform).anchoredPosition;
                foreach (var hero in R.game.world.squad.Heroes)
                {
                    // The map's anchored position shifts tile coordinates into mask pixels, and
                    // adding 0.5 before the floor rounds to the nearest pixel. A tile at (3.6,
                    // 7.2) with a shift of (10, 10) gives pixel (14, 17).
                    Vector2 cell = hero.TilePosition + shift;
                    Assert.Equal(Color.white, mask.GetPixel(Mathf.FloorToInt(cell.x + 0.5f), Mathf.FloorToInt(cell.y + 0.5f)));
                }
                int revealed = Enumerable.Range(0, mask.width).Sum(x => Enumerable.Range(0, mask.height).Count(y => mask.GetPixel(x, y).a > 0f));
                // Counts the pixels with any alpha. At least one must be revealed and at least one
                // must still be fogged.
                Assert.InRange(revealed, 1, mask.width * mask.height - 1);
            });
        }

        [Fact]
        public void TheConsoleListsTheGamesLogLinesAndGivesAnItem()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var panel = SceneObj<GamePanel>.SceneInstance;
                // The developer button is clicked before the backquote key opens the console. The
                // console then gets up to 1500 frames to show its first log row.
                ListenerTests.Click(panel, "DevButton");
                var console = panel.GetComponentInChildren<DevConsoleUI>();
                Tap(KeyCode.BackQuote);
                TaskItemTests.Frames(1500, () => console.GetComponentsInChildren<ReporterUILogElement>().Any());
                var rows = console.GetComponentsInChildren<ReporterUILogElement>().Select(row => row.GetComponent<Text>().text).ToList();
                Assert.Contains(rows, row => row.Contains(" : [Global] "));

                var cheatPanel = panel.GetComponentInChildren<CheatPanelUI>(true);
                ListenerTests.Click(console, "Cheats");
                ListenerTests.Click(cheatPanel, "Items");
                // The cheat's item button is found by its label. Invoking it gives the item to the
                // selected character.
                var axe = cheatPanel.panel.GetComponentsInChildren<Button>(true).Single(b => b.GetComponent<Text>().text == "Axe");
                axe.onClick.Invoke();
                Assert.Contains(InputController.CurrentCharacter.Entity.Items.ReadableItems, i => i.item.name == "Axe");
            });
        }

        /// <summary>Moves the mouse over spots of the prop until the prop is highlighted.</summary>
        internal static void PointAt(PropsEntity prop)
        {
            var bounds = prop.Instance.GetComponent<Collider>().bounds;
            var highlight = prop.Instance.GetComponent<ObjectHighlight>();
            // Tries up to nine spots on a 3x3 grid over the collider's bounds and stops as soon as
            // the prop is highlighted. x moves by -1, 0 or +1 times the x extent, and the rows
            // move y by 0.8, 0 and -0.8 times the y extent. Spot 5 gives 5 % 3 - 1 = 1 and 0.8 - 1
            // * 0.8 = 0, the right middle. If no spot works it returns without failing and leaves
            // the check to the caller.
            for (int spot = 0; spot < 9 && InputController.HighlightedObject != highlight; spot++)
            {
                InputState.SetMousePosition(Camera.main.WorldToScreenPoint(bounds.center + new Vector3(bounds.extents.x * (spot % 3 - 1), bounds.extents.y * (0.8f - spot / 3 * 0.8f), 0f)));
                Frames(5);
            }
        }

        [Fact]
        public void HoveringAHeroOrAPropHighlightsIt()
        {
            MainThread.Run(() =>
            {
                // Starts the world with the heroes at the locker and returns the locker prop and
                // both heroes.
                var (locker, anna, boris) = TaskItemTests.StartAtLocker(1);
                Frames(5);
                InputState.SetMousePosition(Camera.main.WorldToScreenPoint(boris.GetComponent<Collider>().bounds.center));
                Frames(5);
                Assert.Same(boris.GetComponent<CharacterHighlight>(), InputController.HighlightedObject);
                Assert.True(boris.GetComponent<CharacterHighlight>().IsContourOn);

                // Anna walks up beside the locker, whose dark room takes one light: with Boris's,
                // her TaskLighter's trigger lights it.
                HeroControlTests.Click(Camera.main.WorldToScreenPoint(locker.Instance.transform.position + new Vector3(0f, 0f, -1.5f)));
                TaskItemTests.Frames(600, () => locker.Instance.Locator.IsLight);
                // The mouse goes over the locker, at a spot where no hero beside it stands in front.
                PointAt(locker);
                Assert.Same(locker.Instance.GetComponent<ObjectHighlight>(), InputController.HighlightedObject);
                Assert.True(InputController.HighlightedObject.IsMouseOver);
                // Its label types its name beside its task's button.
                var locators = SceneObj<GamePanel>.SceneInstance.locatorsParent;
                // The label may take several frames to appear, so the test waits up to 300 frames
                // for its text. Then exactly one label and one task button must be shown.
                TaskItemTests.Frames(300, () => locators.GetComponentsInChildren<PropsLabel>().Any(l => l.Text.text == LC.T(locker.labelName)));
                Assert.Equal(LC.T(locker.labelName), locators.GetComponentsInChildren<PropsLabel>().Single().Text.text);
                Assert.Equal(locker.Tasks.Single(), locators.GetComponentsInChildren<TaskLocatorButton>().Single().CurrentTask);

                // A point 3 units beyond Boris along z hits nothing, so the highlight clears.
                InputState.SetMousePosition(Camera.main.WorldToScreenPoint(boris.transform.position + new Vector3(0f, 0f, 3f)));
                Frames(2);
                Assert.Null(InputController.HighlightedObject);
            });
        }

        [Fact]
        public void TheBootSceneWritesTheReleaseLogAndTheGenerationLogBesideIt()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var release = SingletonComponent<DistrustReleaseLog>.Instance;
                Assert.NotNull(release);
                // The release log's file name is built from the log path and the singleton's
                // timestamp.
                string text = File.ReadAllText(Path.Combine(release.LogPath, "ReleaseLog_" + release.Timestamp + ".txt"));
                Assert.Contains("MESSAGE: [Global] ReleaseLog on object: ReleaseLog", text);
                // The generation logs share that timestamp, followed by a suffix, with the .py
                // extension.
                Assert.NotEmpty(Directory.GetFiles(release.LogPath, "DistrustGenLog_" + release.Timestamp + "_*.py"));
            });
        }

        [Fact]
        public void AnInGameMenuSliderAppliesASaneVolumeAndEscapeStillWorks()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(2);
                var errors = new List<string>();
                // Only exceptions are collected, so warnings and messages do not fail the check.
                Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
                Application.logMessageReceived += log;
                try
                {
                    Tap(KeyCode.Escape);
                    var menu = (InGameMenuUI)Get<ControlModal>(SceneObj<GamePanel>.SceneInstance, "inGameMenu");
                    Assert.Equal(PlayerProfile.Music, menu.music.value);
                    menu.music.value = 0.5f;
                    ListenerTests.Click(menu.applyButton.gameObject);
                    Frames(2);
                    Assert.Equal(0.5f, PlayerProfile.Music);
                    Assert.True(Get<UnityEngine.Audio.AudioMixer>(SingletonComponent<MusicManager>.Instance, "mixer").GetFloat("MusicVolume", out float db));
                    // The slider value 0.5 becomes 20 * log10(0.5), about -6.021 dB, compared to
                    // three decimals.
                    Assert.Equal(20f * Mathf.Log10(0.5f), db, 3);
                    Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "SoundCheck" && s.isPlaying);
                    Assert.Empty(errors);

                    Tap(KeyCode.Escape);
                    Assert.False(menu.gameObject.activeSelf);
                }
                finally
                {
                    Application.logMessageReceived -= log;
                    // Unhooks the log callback and puts the profile's music volume back to 1 for
                    // later tests.
                    PlayerProfile.Music = 1f;
                }
            });
        }
    }
}
