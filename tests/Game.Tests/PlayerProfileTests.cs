/*
 * Checks how PlayerProfile values stored in PlayerPrefs reach the game: settings applied at boot,
 * the one-time notice when the third character unlocks, and key bindings that persist per slot
 * until reset. The first two tests write their prefs, boot through AchievementTests.Boot, and
 * delete the keys they touched in finally. The key test ends by resetting the bindings.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    public class PlayerProfileTests
    {
        /// <summary>
        /// The pref keys the boot test writes, deleted afterwards; the spellings must match the
        /// game's keys exactly.
        /// </summary>
        private static readonly string[] settings = { "ResolutionWidth", "ResolutionHeight", "FullScreen", "Graphics", "fpsSettings", "Music", "Sound", "Language" };

        [Fact]
        public void BootAppliesTheStoredSettings()
        {
            MainThread.Run(() =>
            {
                // All prefs are written before Boot, so the boot path is the only thing that
                // applies them.
                PlayerPrefs.SetInt("ResolutionWidth", 1600);
                PlayerPrefs.SetInt("ResolutionHeight", 900);
                PlayerPrefs.SetInt("FullScreen", 0);
                PlayerPrefs.SetInt("Graphics", 2);
                PlayerPrefs.SetInt("fpsSettings", 2);
                PlayerPrefs.SetFloat("Music", 0.5f);
                PlayerPrefs.SetFloat("Sound", 1f);
                PlayerPrefs.SetInt("Language", (int)LanguageCode.RU);
                try
                {
                    AchievementTests.Boot();

                    Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
                    Assert.Equal(2, QualitySettings.GetQualityLevel());
                    // FPS setting 2 gives a target of 30 with vSync off.
                    Assert.Equal((30, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));
                    // The audio mixer is a private field of MusicManager and is read by
                    // reflection.
                    var mixer = (AudioMixer)typeof(MusicManager).GetField("mixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MusicManager.Instance);
                    mixer.GetFloat("MusicVolume", out float music);
                    mixer.GetFloat("SoundVolume", out float sound);
                    // The expected levels equal 20·log10 of the stored volumes: 0.5 gives -6.02
                    // and 1 gives 0.
                    Assert.Equal(-6.02f, music, 2);
                    Assert.Equal(0f, sound);
                    Assert.Equal(LanguageCode.RU, Language.CurrentLanguage());
                }
                finally
                {
                    foreach (string key in settings)
                        PlayerPrefs.DeleteKey(key);
                    // Switches back to English so the next test does not run in Russian.
                    Language.SwitchLanguage(LanguageCode.EN);
                }
            });
        }

        [Fact]
        public void UnlockNoticeShowsOnceWhenTheThirdCharacterUnlocks()
        {
            MainThread.Run(() =>
            {
                // With the flag deleted, the notice counts as never shown.
                PlayerPrefs.DeleteKey("Unlock3rdPersonage");
                try
                {
                    AchievementTests.Boot();
                    // The object is created inactive, so its components are added and wired before
                    // any of their Unity callbacks run.
                    var menuObject = new GameObject("MainMenu");
                    menuObject.SetActive(false);
                    var menu = menuObject.AddComponent<MainMenuScene>();
                    var selection = menuObject.AddComponent<SceneCharactersSelection>();
                    selection.UnlockAchievement3rdCharacter = SDK.Instance.Achievements.Achs.Single();
                    var notice = new GameObject("Unlocked3rd");
                    AchievementTests.Set(menu, "interfaceInTeamSelectionScene", selection);
                    AchievementTests.Set(menu, "messageUnlocked3rdPersonage", notice);

                    // Before the games_won stat is raised, the notice stays hidden.
                    menu.ShowMessageUnlock3rdPers();
                    Assert.False(notice.activeSelf);

                    SDK.Instance.SetStat(new PlayerStatTag { name = "games_won" }, 3);
                    // With games_won at 3 the notice shows and the shown flag is saved.
                    menu.ShowMessageUnlock3rdPers();
                    Assert.True(notice.activeSelf);
                    Assert.True(PlayerProfile.ShownUnlock3rdPersonage);

                    // A third call hides the notice again because ShownUnlock3rdPersonage is now
                    // set.
                    menu.ShowMessageUnlock3rdPers();
                    Assert.False(notice.activeSelf);
                }
                finally
                {
                    PlayerPrefs.DeleteKey("Unlock3rdPersonage");
                }
            });
        }

        [Fact]
        public void KeyBindingsKeepTheSavedKeysUntilReset()
        {
            MainThread.Run(() =>
            {
                PlayerProfile.ResetKeys();
                var keys = PlayerProfile.GetKeys();
                // ResetKeys leaves one binding per Keys enum value.
                Assert.Equal(System.Enum.GetValues(typeof(PlayerProfile.Keys)).Length, keys.Count);
                Assert.Equal((KeyCode.M, KeyCode.None), (keys[PlayerProfile.Keys.Minimap].primary, keys[PlayerProfile.Keys.Minimap].secondary));
                Assert.Equal((KeyCode.W, KeyCode.UpArrow), (keys[PlayerProfile.Keys.ScrollUp].primary, keys[PlayerProfile.Keys.ScrollUp].secondary));

                // Only the changed slot is saved, and a fresh GetKeys reads it back.
                keys[PlayerProfile.Keys.Minimap].secondary = KeyCode.N;
                keys[PlayerProfile.Keys.Minimap].Save(PlayerProfile.Keys.Minimap);
                var saved = PlayerProfile.GetKeys()[PlayerProfile.Keys.Minimap];
                Assert.Equal((KeyCode.M, KeyCode.N), (saved.primary, saved.secondary));

                // Resetting clears the saved secondary key back to None.
                PlayerProfile.ResetKeys();
                Assert.Equal(KeyCode.None, PlayerProfile.GetKeys()[PlayerProfile.Keys.Minimap].secondary);
            });
        }
    }
}
