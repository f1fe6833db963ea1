using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The fading and movie parts of the splashes, and the tutorial run behind its gate.</summary>
    public class SplashAndTutorialTests
    {
        [Fact]
        public void FadeLogicFadesInHoldsFadesOutAndIsDestroyed()
        {
            MainThread.Run(() =>
            {
                var gameObject = new GameObject("Fading", typeof(RectTransform));
                var image = gameObject.AddComponent<Image>();
                var fade = gameObject.AddComponent<FadeLogic>();
                fade.destroyOnFinish = true;
                Frames(2);
                Assert.Equal(0f, image.color.a, 2);
                Frames(55);
                Assert.Equal(1f, image.color.a, 2);
                Frames(70);
                Assert.InRange(image.color.a, 0.1f, 0.9f);
                Assert.False(gameObject == null);
                Frames(55);
                Assert.True(gameObject == null);
            });
        }

        [Fact]
        public void AMovieSplashWithoutAMovieEndsAtOnce()
        {
            MainThread.Run(() =>
            {
                var gameObject = new GameObject("Movie");
                gameObject.SetActive(false);
                gameObject.AddComponent<MeshRenderer>();
                var player = gameObject.AddComponent<MovieTexturePlayOnEnable>();
                player.OnMovieEnd = new UnityEngine.Events.UnityEvent();
                bool ended = false;
                player.OnMovieEnd.AddListener(() => ended = true);
                gameObject.SetActive(true);
                Assert.True(ended);
            });
        }

        [Fact]
        public void TheTutorialAsksForTheWorldAndItsControllersWaitForTheGame()
        {
            MainThread.Run(() =>
            {
                BootToMenu();
                var requested = RequestedScenes();
                Get<ButtonWithBrackets>(Menu, "tutorialButton").OnClick();
                Frames(6);
                Assert.True(MainMenuScene.TutorialSelected);
                Assert.Equal(new[] { "world" }, requested);

                // The world's start windows: the tutorial is their provider, and both wait while
                // the game is not initialized (the built-in balance is rejected).
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                var providers = new GameObject("StartWindowProviders");
                providers.transform.SetParent(prefabs.transform);
                providers.AddComponent<StartWindowProviders>();
                var tutorial = providers.AddComponent<TutorialController>();
                var players = new GameObject("TutorialActionPlayers");
                players.transform.SetParent(prefabs.transform);
                typeof(TutorialController).GetField("tutorialActionPlayersPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(tutorial, players.AddComponent<TutorialActionPlayers>());
                var windows = new GameObject("StartWindows");
                windows.SetActive(false);
                typeof(StartWindowsController).GetField("startWindowProvidersPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(windows.AddComponent<StartWindowsController>(), providers.GetComponent<StartWindowProviders>());
                windows.SetActive(true);
                Frames(10);

                Assert.False(GameApp.Instance.IsInitialized);
                Assert.NotNull(TutorialController.Instance);
                Assert.False(TutorialController.Instance.IsTutorialActive);
                Assert.Null(TutorialController.Instance.ShowStartWindow(StartWindows.StartWindowLocation.Unknown));
                Assert.Null(Get<StartWindows.IStartWindowHandle>(StartWindowsController.Instance, "activeStartWindow"));
            });
        }
    }
}
