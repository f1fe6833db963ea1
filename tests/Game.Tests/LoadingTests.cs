/*
 * Checks the loading screen that the boot puts up and the window shown when loading fails. The
 * first test sets the static ProgressStep and feeds UpdateProgress, then reads the screen's
 * percent text and slider. It then checks that input is ignored until LoadComplete and that a
 * pointer press afterwards ends the loading. The second test moves the built-in asset bundle
 * manifest aside while the boot scene loads. It moves the file back in a finally block before any
 * assertion runs, so a failing assertion never leaves the file moved.
 */
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The loading screen the boot puts up, and the load error window.</summary>
    public class LoadingTests
    {
        [Fact]
        public void ProgressStepsFillAndAClickAfterTheLoadHidesTheScreen()
        {
            MainThread.Run(() =>
            {
                BootToMenu();
                var screen = (GameLoadingScreen)LoadingScreen.Instance;
                LoadingScreen.Show();
                Assert.Equal("0%", screen.percentText.text);

                // The same UpdateProgress(0f) call gives 5% under the generate step and 75% under
                // the load step, so the shown percent depends on the current step as well as on
                // the value passed.
                LoadingScreen.ProgressStep = LoadingScreen.ProgressStepOnGenerate;
                LoadingScreen.UpdateProgress(0f);
                Assert.Equal("5%", screen.percentText.text);
                LoadingScreen.UpdateProgress(0.5f);
                Assert.Equal(0.5f, screen.loadingSlider.value);
                LoadingScreen.ProgressStep = LoadingScreen.ProgressStepOnLoad;
                LoadingScreen.UpdateProgress(0f);
                Assert.Equal("75%", screen.percentText.text);
                LoadingScreen.UpdateProgress(0f);
                LoadingScreen.UpdateProgress(0f);
                Assert.Equal("99%", screen.percentText.text);
                Assert.Equal(1f, screen.loadingSlider.value);

                // CompleteInTime(1f) restarts the slider, and after 25 frames it is expected to be
                // about halfway; the 0.45 to 0.55 range allows for frame timing.
                LoadingScreen.CompleteInTime(1f);
                Frames(25);
                Assert.InRange(screen.loadingSlider.value, 0.45f, 0.55f);

                // A key before the load is done does nothing; after it, the screen goes.
                Tap(KeyCode.Space);
                // The load is not complete yet, so the Space tap leaves the screen up.
                Assert.True(LoadingScreen.IsLoading);
                LoadingScreen.LoadComplete();
                Assert.Equal("100%", screen.percentText.text);
                Assert.Equal("Click to start", screen.loadingText.text);
                // The press is sent with null event data, so the test depends on the handler not
                // reading it.
                screen.OnPointerDown(null);
                Frames(1);
                Assert.False(LoadingScreen.IsLoading);
                // Hiding leaves the component enabled; only the loading flag changes and the text
                // is cleared.
                Assert.True(screen.enabled);
                Assert.Equal(string.Empty, screen.loadingText.text);
            });
        }

        [Fact]
        public void AMissingBuiltInManifestShowsTheErrorWindowAndQuitsOnConfirm()
        {
            MainThread.Run(() =>
            {
                string manifest = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "AssetBundleManifest");
                File.Move(manifest, manifest + ".moved");
                try
                {
                    EngineHost.RegisterScene(BootScene.Name, BootScene.Build);
                    SceneManager.LoadScene(BootScene.Name);
                    // Thirty frames give the boot time to find that the manifest is missing and to
                    // show the window.
                    Frames(30);
                }
                finally
                {
                    File.Move(manifest + ".moved", manifest);
                }
                var window = Object.FindObjectOfType<LoadingErrorWindow>();
                Assert.Same(SingletonPrefabObj<GameApplication>.Instance.transform, window.transform.parent);
                Assert.Equal(LC.T("loading_screen_resources_corrupted_reinstall_required"), window.messageText.text);
                // A one-frame run that returns 1 shows the window is still waiting; after Confirm,
                // a run that returns fewer than the five frames asked for is taken as the
                // application quitting.
                Assert.Equal(1, EngineHost.Run(1));

                Click(window, "Confirm");
                Assert.True(EngineHost.Run(5) < 5);
            });
        }
    }
}
