/*
 * The boot scene runs until it asks for the main menu, and the test then checks what boot did
 * along the way. Log messages and the name of each scene loaded are captured only while the frames
 * run, and both handlers are removed in the finally block. The asserts check the applied
 * resolution and language, the loaded asset bundles, and that the balance was rejected, which
 * leaves the app uninitialized and still loading.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootLoadsBundlesRejectsBalanceAppliesSettingsAndAsksForMainMenu()
        {
            MainThread.Run(() =>
            {
                // The stored resolution is set in advance so the test can check that boot applies
                // it to the screen.
                PlayerPrefs.SetInt("ResolutionWidth", 1280);
                PlayerPrefs.SetInt("ResolutionHeight", 720);
                var messages = new List<string>();
                Logger.OnLogEventDelegate handler = (ref LogEvent e) => messages.Add(e.message);
                string requested = null;
                // Only the name of the last scene loaded is kept.
                UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode> loaded = (scene, mode) => requested = scene.name;
                Logger.OnLogEvent += handler;
                SceneManager.sceneLoaded += loaded;
                try
                {
                    EngineHost.RegisterScene(BootScene.Name, BootScene.Build);
                    SceneManager.LoadScene(BootScene.Name);
                    // The loop stops once the main menu scene is requested, or after 200 frames.
                    for (int frame = 0; frame < 200 && requested != "MainMenuScene"; frame++)
                        EngineHost.Frame();
                }
                finally
                {
                    Logger.OnLogEvent -= handler;
                    SceneManager.sceneLoaded -= loaded;
                }

                Assert.Equal("MainMenuScene", requested);
                Assert.Contains("[Global] LoadSceneOnStart MainMenuScene", messages);
                Assert.Equal((1280, 720), (Screen.width, Screen.height));
                Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());

                Assert.NotNull(SingletonComponent<AssetBundleLoader>.Instance.AssetBundlesInstance);
                // The loaded bundles' version must match the version the accessor reports.
                Assert.Equal(SingletonComponent<AssetBundleLoader>.Instance.AssetBundlesInstance.Version, AssetBundleAccessor.Instance.AssetBundlesVersion);

                // The placeholder key rejects the built-in balance, and the loader's throw stops
                // the boot before Initialize.
                Assert.Contains(messages, m => m.StartsWith("[Application] Failed to parse and validate balance: System.Security.Cryptography.CryptographicException"));
                Assert.Contains("Failed to load BuiltIn balance", string.Join("\n", messages));
                // With the balance rejected, no balance instance exists, the app is not
                // initialized, and the loading screen stays up.
                Assert.Null(SingletonComponent<BalanceLoader>.Instance.BalanceInstance);
                Assert.False(GameApp.Instance.IsInitialized);
                Assert.True(LoadingScreen.IsLoading);
            });
        }
    }
}
