/*
 * Drives UI controls without the event system's raycasting: Click and Point build a
 * PointerEventData and call the click, enter or exit handler interfaces directly on the target
 * object's own components. The tests use these helpers to change the language in the options menu
 * and check that the captions follow, to hover the hero panel's map button, and to open and close
 * the in-game menu from the HUD. Each test body is handed to MainThread.Run. The language test
 * clears the saved Language preference and switches back to English in its finally block, so the
 * tests that follow start in English.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>Clicks on controls, which reach their handlers through the persistent listeners
    /// the scenes and prefabs save.</summary>
    public class ListenerTests
    {
        /// <summary>A left click on the object at a screen position, as the event system sends it:
        /// each of its active and enabled click handlers hears it.</summary>
        internal static void Click(GameObject target, Vector2 position = default)
        {
            // Position and press position are the same point, so a handler that compares them sees
            // a click with no drag; by default both are the screen origin.
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position };
            // GetComponents reads only the target object and not its children, so the target must
            // be the object that holds the handler.
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
                if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                    handler.OnPointerClick(data);
        }

        /// <summary>The pointer entering or leaving the object, as the event system sends it.</summary>
        internal static void Point(GameObject target, bool enter)
        {
            // Only pointerEnter is filled in; the position stays at its default.
            var data = new PointerEventData(EventSystem.current) { pointerEnter = target };
            // Every component is visited and cast, so one loop serves both directions; a component
            // that implements neither interface is skipped by the null-conditional call.
            foreach (Component handler in target.GetComponents<Component>())
                if (enter)
                    (handler as IPointerEnterHandler)?.OnPointerEnter(data);
                else
                    (handler as IPointerExitHandler)?.OnPointerExit(data);
        }

        /// <summary>
        /// Finds the descendant by a slash-separated path under root; Transform.Find returns null
        /// for a wrong path, which then fails with a NullReferenceException at .gameObject.
        /// </summary>
        internal static void Click(Component root, string path)
        {
            Click(root.transform.Find(path).gameObject);
        }

        [Fact]
        public void ALanguagePickedInTheOptionsIsAppliedByTheApplyButton()
        {
            MainThread.Run(() =>
            {
                try
                {
                    ClearSaves();
                    PlayerProfile.GamesStarted = 1;
                    BootToMenu();
                    var menu = Menu;
                    Click(Get<ButtonWithBrackets>(menu, "optionsButton").gameObject);
                    // FindObjectOfType returns only active objects, so the lookup has to come
                    // after the click that shows the options.
                    var options = Object.FindObjectOfType<InGameMenuUI>();
                    // The menu's and the options' captions, redrawn by the Apply.
                    var captions = new[] { "continueButton", "newGameButton", "tutorialButton", "optionsButton", "creditsButton", "quitButton" }
                        .Select(button => Get<Text>(Get<ButtonWithBrackets>(menu, button), "caption"))
                        .Concat(new[] { "MainOptions/Close", "MainOptions/Controls", "MainOptions/Brightness", "Apply", "ApplyKeys", "ApplyBright" }
                        .Select(path => options.transform.Find(path + "/Label").GetComponent<Text>()))
                        .Concat(new[] { "KeyOptions/Back", "KeyOptions/Close", "KeyOptions/RestoreDefaults", "BrightOptions/Back", "BrightOptions/Close" }
                        .Select(path => options.transform.Find(path + "/Label").GetComponent<Text>())).ToArray();
                    // The 17 captions are read in the order the array was built: 6 menu buttons, 6
                    // labels on the main options screen, then 5 on the Controls and Brightness
                    // screens.
                    Assert.Equal(new[] { "Continue", "New game", "Tutorial", "Options", "Credits", "Quit", "Close", "Controls", "Brightness", "Apply", "Apply", "Apply",
                        "Back", "Close", "Restore defaults", "Back", "Close" }, captions.Select(t => t.text));
                    // Apply starts out non-interactable, and a Button ignores clicks while it is
                    // not interactable, so the click below only works if the dropdown change
                    // enables it.
                    Assert.False(options.applyButton.interactable);
                    // Dropdown.value takes an index, so the index of RU in the settings list is
                    // looked up rather than the enum value being used directly.
                    options.language.value = Language.settings.availableLanguges.FindIndex(l => l == LanguageCode.RU);
                    Click(options.applyButton.gameObject);
                    Assert.Equal(LanguageCode.RU, PlayerProfile.LangCode);
                    Assert.Equal("Нажмите, чтобы начать", LC.T("Click_to_start"));
                    // Only the first 12 captions are checked here; the last 5 are on screens that
                    // are not open yet and are checked after they open.
                    Assert.Equal(new[] { "Продолжить", "Новая игра", "Обучение", "Настройки", "Авторы", "Выход", "Закрыть", "Управление", "Яркость", "Применить", "Применить", "Применить" },
                        captions.Take(12).Select(t => t.text));
                    Frames(1);
                    // The Controls and Brightness screens show theirs as they open.
                    Click(options, "MainOptions/Controls");
                    // Back returns to the main options screen so that its Brightness button can be
                    // clicked next.
                    Click(options, "KeyOptions/Back");
                    Click(options, "MainOptions/Brightness");
                    // These are the same Text components that were gathered before the switch, so
                    // the check shows they were redrawn in place and not replaced.
                    Assert.Equal(new[] { "Назад", "Закрыть", "По умолчанию", "Назад", "Закрыть" }, captions.Skip(12).Select(t => t.text));
                    Click(options, "BrightOptions/Back");

                    // The difficulty panel opens in the language.
                    Click(options, "MainOptions/Close");
                    Assert.False(options.gameObject.activeSelf);
                    Click(Get<ButtonWithBrackets>(menu, "newGameButton").gameObject);
                    var challenge = Get<ButtonChangeDifficulty>(menu, "startGameChallengeButton");
                    var adventure = Get<ButtonChangeDifficulty>(menu, "startGameAdventureButton");
                    Assert.Equal(new[] { "Испытание", "Игра, какой она задумана", "Приключение", "Игра помягче для первой зимовки" },
                        new[] { challenge.nameDifficulty.text, challenge.descriptionDifficulty.text, adventure.nameDifficulty.text, adventure.descriptionDifficulty.text });
                    // So does the team selection.
                    Click(adventure.gameObject);
                    Frames(2);
                    Assert.Equal("Назад", Find("MainMenu/CharacterSelection/BackButton/Label").GetComponent<Text>().text);
                }
                finally
                {
                    PlayerPrefs.DeleteKey("Language");
                    Language.SwitchLanguage(LanguageCode.EN);
                }
            });
        }

        [Fact]
        public void HoveringTheHeroPanelsMapButtonPlaysItsAnimation()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(2);
                GameObject button = Object.FindObjectOfType<CharacterIconInterfaceUI>().transform.Find("mapButton").gameObject;
                var animation = button.GetComponentInChildren<RawImageAnimator>();
                Assert.False(animation.Play);
                Point(button, true);
                Assert.True(animation.Play);
                Point(button, false);
                Assert.False(animation.Play);
            });
        }

        [Fact]
        public void TheHudMenuButtonOpensTheMenuAndItsCloseButtonClosesIt()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(2);
                var panel = SceneObj<GamePanel>.SceneInstance;
                Click(panel, "MenuButton");
                Assert.True(panel.IsInGameMenuShown());
                Assert.True(R.game.scheduler.IsStopped());
                // The inGameMenu member is read as a ControlModal and cast, so the cast throws if
                // that object is not an InGameMenuUI.
                Click((InGameMenuUI)Get<ControlModal>(panel, "inGameMenu"), "MainOptions/Close");
                Assert.False(panel.IsInGameMenuShown());
                // Closing the menu has to restart the scheduler that opening it stopped.
                Assert.False(R.game.scheduler.IsStopped());
            });
        }
    }
}
