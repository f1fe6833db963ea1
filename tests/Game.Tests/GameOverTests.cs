/*
 * Starts a world with the menu scene registered, often saves it, and drives each way a session can
 * end. These are the last hero falling, the story ending actions, a lore window marked for the
 * menu, and the end-game logo. Each test checks whether the save was cleared and which window or
 * scene comes next. Frames are stepped through RunUntil, and keys are pressed through InputState,
 * each held for one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Balance;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Game over and the endings: the game-over window, the end-game logo, the ending actions.</summary>
    public class GameOverTests
    {
        /// <summary>
        /// Steps frames until done returns true or maxFrames frames have run; it never fails on
        /// timeout, so each caller asserts the condition afterwards.
        /// </summary>
        private static void RunUntil(Func<bool> done, int maxFrames = 1000)
        {
            for (int frame = 0; frame < maxFrames && !done(); frame++)
                EngineHost.Frame();
        }

        private static void StartWorld()
        {
            // Every test here starts through this method, so the menu scene is registered whenever
            // a world is started.
            EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
            WorldSessionTests.StartWorld();
        }

        [Fact]
        public void WhenTheLastHeroFallsTheGameOverWindowClearsTheSaveAndItsMainMenuLoadsTheMenu()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                // A save is written first so the test can see it being cleared.
                GameSessionControllersAggregator.Save();
                var squad = R.game.world.squad;
                var heroes = squad.Heroes;
                // One hero falls while the other stands: the game goes on.
                heroes[0].Instance.Anabiosis();
                // After up to 200 frames the window is still not up: one fallen hero does not end
                // the game.
                RunUntil(() => GameOverUI.active, 200);
                Assert.False(GameOverUI.active);

                // The last one of the squad falls: after the panel's delay, the game-over window.
                squad.RemoveCharacter(heroes[0]);
                heroes[1].Instance.Anabiosis();
                RunUntil(() => GameOverUI.active);
                Assert.True(GameOverUI.active);
                // One more frame passes before checking that the save is gone.
                EngineHost.Frame();
                Assert.False(GameSessionControllersAggregator.SaveExist);

                // Down then Return, each held for one frame, chooses the window's second entry,
                // which leads to the main menu.
                InputState.Press(KeyCode.DownArrow);
                EngineHost.Frame();
                InputState.Release(KeyCode.DownArrow);
                InputState.Press(KeyCode.Return);
                EngineHost.Frame();
                InputState.Release(KeyCode.Return);
                RunUntil(() => SceneManager.GetActiveScene().name == MenuScene.Name);
                Assert.Equal(MenuScene.Name, SceneManager.GetActiveScene().name);
                // The menu is not set to open character selection at its start.
                Assert.False(MainMenuScene.SetCharacterSelectionUIAtStart);
            });
        }

        [Fact]
        public void StoryEndingActionsRestartTheGameOrLeaveForTheMainMenu()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                GameSessionControllersAggregator.Save();
                // The old game object is kept so the restart can be detected as a new R.game.
                var old = R.game;
                new StoryEventRestartGameAction().Apply(R.game.env);
                Assert.False(GameSessionControllersAggregator.SaveExist);
                RunUntil(() => !ReferenceEquals(R.game, old), 200);
                Assert.True(WorldScene.RunUntilStarted(3000));
                // The new world starts within 3000 frames and is not loaded from a save.
                Assert.False(R.game.Dungeon.wasLoaded);

                // On the restarted game, the main-menu action leads to the menu scene.
                new StoryEventMainMenu().Apply(R.game.env);
                RunUntil(() => SceneManager.GetActiveScene().name == MenuScene.Name, 200);
                Assert.Equal(MenuScene.Name, SceneManager.GetActiveScene().name);
            });
        }

        [Fact]
        public void ClosingALoreWindowMarkedForTheMenuClearsTheSaveAndLeavesForTheMenu()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                GameSessionControllersAggregator.Save();
                var action = new ShowInGamePanel();
                // The private prefab field is set by reflection to the EndingLore prefab.
                typeof(ShowInGamePanel).GetField("prefab", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(action, new AssetRef<ControlModal> { assetRef = Resources.Load<LoreWindowUI>("Prefabs/EndingLore") });
                // ToList enumerates the result of Handle so the handler's steps run.
                action.Handle(R.game.world.squad.Heroes[0]).ToList();
                Assert.IsType<LoreWindowUI>(ControlModal.CurrentModalControl);
                // While the lore window is open, the game scheduler is stopped.
                Assert.True(R.game.scheduler.IsStopped());

                InputState.Press(KeyCode.Escape);
                EngineHost.Frame();
                InputState.Release(KeyCode.Escape);
                // Escape closes the window, and the save is cleared within that frame.
                Assert.False(GameSessionControllersAggregator.SaveExist);
                RunUntil(() => SceneManager.GetActiveScene().name == MenuScene.Name, 300);
                Assert.Equal(MenuScene.Name, SceneManager.GetActiveScene().name);
            });
        }

        [Fact]
        public void ShowEndGamePlaysTheSplashesAndCreditsThenLoadsTheMainMenu()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                GameSessionControllersAggregator.Save();
                var logo = Resources.Load<EndGameLogo>("Prefabs/EndGameLogo");
                new ShowEndGame { logo = new AssetRef<EndGameLogo> { assetRef = logo } }.Apply(R.game.env);
                Assert.False(GameSessionControllersAggregator.SaveExist);
                RunUntil(() => UnityEngine.Object.FindObjectOfType<CreditsUI>() != null, 300);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<CreditsUI>());
                // softGodMode is on while the credits run and is turned off once the menu loads.
                Assert.True(B.gameSettings.cheats.softGodMode);
                RunUntil(() => SceneManager.GetActiveScene().name == MenuScene.Name, 300);
                Assert.Equal(MenuScene.Name, SceneManager.GetActiveScene().name);
                Assert.False(B.gameSettings.cheats.softGodMode);
            });
        }

        [Fact]
        public void SkippingTheFirstSplashEarlyStillHidesTheGameUi()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                var logo = Resources.Load<EndGameLogo>("Prefabs/EndGameLogo");
                new ShowEndGame { logo = new AssetRef<EndGameLogo> { assetRef = logo } }.Apply(R.game.env);
                EngineHost.Frame();
                // Escape is pressed one frame after the end game starts, during the first splash.
                InputState.Press(KeyCode.Escape);
                EngineHost.Frame();
                InputState.Release(KeyCode.Escape);
                EngineHost.Frame();
                // The credits appear right after the skip.
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<CreditsUI>());
                // softGodMode still comes on after the early skip, and goes off again once the
                // menu loads.
                RunUntil(() => B.gameSettings.cheats.softGodMode, 200);
                Assert.True(B.gameSettings.cheats.softGodMode);
                RunUntil(() => SceneManager.GetActiveScene().name == MenuScene.Name, 300);
                Assert.False(B.gameSettings.cheats.softGodMode);
            });
        }

        [Fact]
        public void TheEndingDialogActionShowsTheGameOverWindowExceptOnTheAlienShip()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                R.game.world.isCurrentZoneAlienShip = true;
                new StoryEventGamesComEndingDialog().Apply(R.game.env);
                // On the alien ship no game-over window appears within 300 frames.
                RunUntil(() => GameOverUI.active, 300);
                Assert.False(GameOverUI.active);

                R.game.world.isCurrentZoneAlienShip = false;
                new StoryEventGamesComEndingDialog().Apply(R.game.env);
                RunUntil(() => GameOverUI.active, 300);
                // Off the alien ship the same action raises the game-over window.
                Assert.True(GameOverUI.active);
            });
        }
    }
}
