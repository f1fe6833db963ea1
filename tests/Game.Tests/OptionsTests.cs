/*
 * Drives the options window from the main menu the way a player would, using clicks, key taps and
 * frame steps from the MenuTests and ListenerTests helpers. Each test first sets the PlayerProfile
 * values it checks and opens the window with OpenOptions. It then asserts on the widgets and on
 * the profile or PlayerPrefs values they write. The cases are the apply-on-close dialog, the
 * brightness panel, and key rebinding across two slots, including conflict marking and restoring
 * the defaults.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The options window, opened from the main menu.</summary>
    public class OptionsTests
    {
        /// <summary>
        /// Boots to the menu on every call and clicks its options button, then finds the window by
        /// type.
        /// </summary>
        private static InGameMenuUI OpenOptions()
        {
            BootToMenu();
            Get<ButtonWithBrackets>(Menu, "optionsButton").OnClick();
            return Object.FindObjectOfType<InGameMenuUI>();
        }

        /// <summary>
        /// Key rows are the siblings of keyListItem. A row is matched by its Name label's
        /// localization key, "key_" plus the enum name (for example "key_Minimap"), and inactive
        /// rows are skipped.
        /// </summary>
        private static GameObject KeyRow(InGameMenuUI options, PlayerProfile.Keys key)
        {
            return options.keyListItem.transform.parent.Cast<Transform>()
                .Select(t => t.gameObject)
                .First(row => row.activeSelf && row.transform.Find("Name").GetComponent<TranslateText>().LocalizationKey == "key_" + key);
        }

        [Fact]
        public void AnEditAsksToApplyOnCloseAndIsSavedOrForgotten()
        {
            MainThread.Run(() =>
            {
                // Both settings start at 0, so a forgotten edit and a saved one can be told apart.
                PlayerProfile.Quality = 0;
                PlayerProfile.FPSSettings = 0;
                var options = OpenOptions();
                Assert.False(options.applyButton.interactable);

                // An unapplied edit: closing asks; forgetting keeps the profile as it was.
                options.quality.value = 1;
                Assert.True(options.applyButton.interactable);
                Click(options, "MainOptions/Close");
                Assert.True(options.gameObject.activeSelf);
                var box = MessageBox(out string message);
                Assert.Equal("opt_dialog_unapplied", message);
                // No closes the window without saving, after one frame, and Quality stays 0.
                Click(box, "No");
                Frames(1);
                Assert.False(options.gameObject.activeSelf);
                Assert.Equal(0, PlayerProfile.Quality);

                // Applying saves the edits.
                Get<ButtonWithBrackets>(Menu, "optionsButton").OnClick();
                options.FPSSettings.value = 2;
                Click(options, "MainOptions/Close");
                Click(MessageBox(out message), "Yes");
                // Two frames let Yes save the edit and close the window.
                Frames(2);
                Assert.False(options.gameObject.activeSelf);
                Assert.Equal(2, PlayerProfile.FPSSettings);
                // FPS setting 2 gives a target of 30 frames per second, the same mapping the boot
                // test in the profile tests expects.
                Assert.Equal(30, Application.targetFrameRate);
                // Put back to 0 so the next test does not inherit the edit.
                PlayerProfile.FPSSettings = 0;
            });
        }

        [Fact]
        public void BrightnessByArrowsIsAppliedToTheProfile()
        {
            MainThread.Run(() =>
            {
                // A profile brightness of 0.5 shows as 5 on the slider, ten times the stored
                // value.
                PlayerProfile.Brightness = 0.5f;
                var options = OpenOptions();
                Click(options, "MainOptions/Brightness");
                Assert.True(options.brightOptions.activeSelf);
                Assert.Equal(5f, options.brightness.value);
                Assert.False(options.applyBrightButton.interactable);
                // One left-arrow step takes the slider from 5 to 4. Before Apply only the backdrop
                // colour changes; Apply stores 0.4 and returns to the main options.
                Tap(KeyCode.LeftArrow);
                Assert.Equal(0.58f, options.brightBack.GetComponent<Image>().color.r, 3);
                Assert.True(options.applyBrightButton.interactable);
                Click(options.applyBrightButton.gameObject);
                Assert.Equal(0.4f, PlayerProfile.Brightness, 3);
                Assert.True(options.mainOptions.activeSelf);
            });
        }

        [Fact]
        public void TwoKeyRebindingRefusesATakenKeyAndRestoresTheDefaults()
        {
            MainThread.Run(() =>
            {
                PlayerProfile.ResetKeys();
                PlayerPrefs.SetInt("Log_primary", (int)KeyCode.I);
                InputController.keys = PlayerProfile.GetKeys();
                var options = OpenOptions();
                Click(options, "MainOptions/Controls");
                Frames(1);

                // A free key is taken by the next press and applied.
                GameObject row = KeyRow(options, PlayerProfile.Keys.Minimap);
                // ButtonP and ButtonS start listening on the primary and secondary slots, whose
                // labels are KeyP and KeyS. A frame passes between the click and the tap.
                row.transform.Find("ButtonP").GetComponent<Button>().onClick.Invoke();
                Frames(1);
                Tap(KeyCode.F9);
                Assert.Equal("F9", row.transform.Find("KeyP").GetComponent<Text>().text);
                // The row already shows F9, but InputController keeps M until applyKeysButton
                // commits the key, along with its "Minimap_primary" pref.
                Assert.Equal(KeyCode.M, InputController.keys[PlayerProfile.Keys.Minimap].primary);
                Click(options.applyKeysButton.gameObject);
                Assert.Equal(KeyCode.F9, InputController.keys[PlayerProfile.Keys.Minimap].primary);
                Assert.Equal((int)KeyCode.F9, PlayerPrefs.GetInt("Minimap_primary"));

                // A slot whose key another action holds too is marked and not rebound.
                GameObject log = KeyRow(options, PlayerProfile.Keys.Log);
                log.transform.Find("ButtonP").GetComponent<Button>().onClick.Invoke();
                Frames(1);
                Tap(KeyCode.F8);
                // The refused press turns the label red and leaves it showing I.
                Assert.Equal(new Color(1f, 0f, 0f, 1f), log.transform.Find("KeyP").GetComponent<Text>().color);
                Assert.Equal("I", log.transform.Find("KeyP").GetComponent<Text>().text);
                // The refusal lets the next rebind in.
                Frames(1);
                // The secondary slot of the Minimap row still accepts F7 after the refusal.
                row.transform.Find("ButtonS").GetComponent<Button>().onClick.Invoke();
                Frames(1);
                Tap(KeyCode.F7);
                Assert.Equal("F7", row.transform.Find("KeyS").GetComponent<Text>().text);

                // Restoring the defaults asks first.
                Click(options, "KeyOptions/RestoreDefaults");
                var box = MessageBox(out string message);
                Assert.Equal("opt_dialog_unapplied", message);
                Click(box, "Yes");
                Frames(1);
                Assert.Equal(KeyCode.M, InputController.keys[PlayerProfile.Keys.Minimap].primary);
                Assert.Equal(KeyCode.L, InputController.keys[PlayerProfile.Keys.Log].primary);
                Assert.True(options.mainOptions.activeSelf);
            });
        }
    }
}
