/*
 * The tests boot to the main menu, click Tutorial and run the world until it starts. They check
 * that the world was built from B.ABC.Tutorial's seed, zone and heroes, and how the in-game menu
 * behaves during the tutorial.
 */
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The tutorial run: the main menu's Tutorial, then the world made from the tutorial's
    /// config.</summary>
    public class TutorialRunTests
    {
        /// <summary>Boots to the main menu and clicks Tutorial, then runs the world until it has
        /// started.</summary>
        private static void StartTutorial()
        {
            ClearSaves();
            // The world builder is registered before booting, so the tutorial's load can build it.
            EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
            BootToMenu();
            Get<ButtonWithBrackets>(Menu, "tutorialButton").OnClick();
            // The test fails unless the world starts within the limit of 3000 given to
            // RunUntilStarted.
            Assert.True(WorldScene.RunUntilStarted(3000));
        }

        [Fact]
        public void TheTutorialWorldIsMadeFromTheTutorialConfigAndItsControllersWaitForTheGame()
        {
            MainThread.Run(() =>
            {
                StartTutorial();
                var tutorial = B.ABC.Tutorial;
                Assert.True(MainMenuScene.TutorialSelected);
                Assert.Equal(tutorial.Seed, R.Seed);
                Assert.Equal(new[] { "TutorialZone" }, R.game.world.ZoneEntities.Select(z => z.Shape.config.name));
                Assert.True(R.game.world.IsInTutorial);
                Assert.Equal(tutorial.Heroes.Select(h => h.name), R.game.world.squad.Heroes.Select(h => h.Description.name));
                // Single asserts the tutorial squad has exactly one hero.
                var hero = R.game.world.squad.Heroes.Single();
                Assert.Equal("Bunkroom", hero.CurrentRoom.Tag.name);

                // The start windows and the tutorial wait while the game is not initialized (the
                // built-in balance is rejected).
                Frames(10);
                // The game stays uninitialized, so the tutorial is not active and no start window
                // is open.
                Assert.False(GameApp.Instance.IsInitialized);
                Assert.NotNull(R.tutorialController);
                Assert.False(R.tutorialController.IsTutorialActive);
                Assert.Null(Get<StartWindows.IStartWindowHandle>(StartWindowsController.Instance, "activeStartWindow"));
            });
        }

        [Fact]
        public void InTheTutorialTheMenuDoesNotPauseAndOffersToLeaveTheTutorial()
        {
            MainThread.Run(() =>
            {
                StartTutorial();
                Frames(2);
                Tap(KeyCode.Escape);
                var menu = (InGameMenuUI)Get<ControlModal>(SceneObj<GamePanel>.SceneInstance, "inGameMenu");
                Assert.True(menu.gameObject.activeSelf);
                // The in-game menu opens without stopping the scheduler.
                Assert.False(R.game.scheduler.IsStopped());
                Assert.Equal("exit_tutorial", menu.exitButton.GetComponentInChildren<TranslateText>(true).LocalizationKey);
                Click(menu, "Exit");
                // MessageBox gives back the key of the message the exit click shows.
                MessageBox(out string message);
                Assert.Equal("opt_dialog_exit_tutorial_message", message);
            });
        }
    }
}
