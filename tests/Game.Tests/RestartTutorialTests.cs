/*
 * Drives real menu and world scenes on the main thread to check two paths: Shift+R after a save
 * deletes the save and builds a fresh game with the same heroes, seed and layout; and the tutorial
 * started from the menu builds its own one-zone world with its own heroes, leaves the save file's
 * text unchanged, and Continue then loads that save. Both tests register the world scene's builder
 * with EngineHost before the menu starts a game. The second test clears the world in a finally
 * block so a failed assertion does not leave it for later tests.
 */
using System.IO;
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>Restarting a game started from the menu, and the tutorial beside a saved game.</summary>
    public class RestartTutorialTests
    {
        /// <summary>The restart key: Shift+R in the world.</summary>
        internal static void ShiftR()
        {
            // Shift is held down across the R tap and released after it, so the modifier does not
            // stay pressed for later input.
            InputState.Press(KeyCode.LeftShift);
            Tap(KeyCode.R);
            InputState.Release(KeyCode.LeftShift);
        }

        [Fact]
        public void ShiftRStartsTheGameOverWithTheSameTeamInTheSameWorld()
        {
            MainThread.Run(() =>
            {
                EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
                var selection = TeamSelectionTests.OpenSelection();
                // The same world needs a set seed, as the editor sets it; the shipped data draws one.
                B.ABC.Seed = 1001;
                // The team comes from the first slot's plus/minus click and two clicks on the
                // third icon; the assertion below pins it as Anna and Chris.
                selection.PlusMinusClick(TeamSelectionTests.Slots(selection)[0]);
                var icons = TeamSelectionTests.Icons(selection);
                TeamSelectionTests.ClickIcon(icons[2]);
                TeamSelectionTests.ClickIcon(icons[2]);
                ListenerTests.Click(selection, "StartButton");
                Frames(70);
                Tap(KeyCode.Space);
                Assert.True(WorldScene.RunUntilStarted(3000));
                // Layout and seed are captured before the restart so the reloaded world can be
                // compared with them.
                string layout = WorldSessionTests.Layout();
                uint seed = R.Seed;
                Assert.Equal(new[] { "Anna", "Chris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                // The save is written first so the restart can be seen to remove it.
                GameSessionControllersAggregator.Save();

                ShiftR();
                // Checked straight after the key, before any frame runs, so the save is gone as
                // soon as the restart is pressed.
                Assert.False(GameSessionControllersAggregator.SaveExist);
                WorldSessionTests.RunUntilReloaded();
                // wasLoaded false shows the new game was built afresh rather than read from a
                // save.
                Assert.False(R.game.Dungeon.wasLoaded);
                Assert.Equal(new[] { "Anna", "Chris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                Assert.NotNull(InputController.CurrentCharacter);
                Assert.Equal(seed, R.Seed);
                Assert.Equal(layout, WorldSessionTests.Layout());
            });
        }

        [Fact]
        public void TheTutorialBuildsItsOwnWorldAndLeavesTheSavedGameAlone()
        {
            MainThread.Run(() =>
            {
                // With saves cleared, Single() below finds the one file this test writes; any
                // other file would make it throw.
                ClearSaves();
                WorldSessionTests.StartWorld();
                try
                {
                    string layout = WorldSessionTests.Layout();
                    GameSessionControllersAggregator.Save();
                    string path = Directory.GetFiles(SavePath(string.Empty)).Single();
                    string saved = File.ReadAllText(path);
                    // Reset tears down the running world, so the world scene has to be registered
                    // again before the menu can start one.
                    EngineHost.Reset();

                    EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
                    BootToMenu();
                    Get<ButtonWithBrackets>(Menu, "tutorialButton").OnClick();
                    Assert.True(WorldScene.RunUntilStarted(3000));
                    Assert.Equal(new[] { "TutorialZone" }, R.game.world.ZoneEntities.Select(z => z.Shape.config.name));
                    Assert.Equal(B.ABC.Tutorial.Heroes.Select(h => h.name), R.game.world.squad.Heroes.Select(h => h.Description.name));

                    // Leaving the tutorial by the in-game menu.
                    Frames(2);
                    Tap(KeyCode.Escape);
                    ListenerTests.Click(Get<ControlModal>(SceneObj<GamePanel>.SceneInstance, "inGameMenu"), "Exit");
                    ListenerTests.Click(MessageBox(out string message), "Yes");
                    Frames(3);
                    Assert.Equal(MenuScene.Name, SceneManager.GetActiveScene().name);
                    // Comparing the whole text shows the tutorial neither rewrote nor deleted the
                    // save.
                    Assert.Equal(saved, File.ReadAllText(path));

                    var continueButton = Get<ButtonWithBrackets>(Menu, "continueButton");
                    Assert.True(continueButton.IsActive);
                    continueButton.OnClick();
                    Assert.True(WorldScene.RunUntilStarted(3000));
                    Assert.True(R.game.Dungeon.wasLoaded);
                    Assert.Equal(layout, WorldSessionTests.Layout());
                    // Anna and Boris are the team StartWorld saved, not the tutorial's heroes.
                    Assert.Equal(new[] { "Anna", "Boris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                }
                finally
                {
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
