using UnityEngine;
using UnityEngine.EventSystems;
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
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position };
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
                if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                    handler.OnPointerClick(data);
        }

        /// <summary>The pointer entering or leaving the object, as the event system sends it.</summary>
        internal static void Point(GameObject target, bool enter)
        {
            var data = new PointerEventData(EventSystem.current) { pointerEnter = target };
            foreach (Component handler in target.GetComponents<Component>())
                if (enter)
                    (handler as IPointerEnterHandler)?.OnPointerEnter(data);
                else
                    (handler as IPointerExitHandler)?.OnPointerExit(data);
        }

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
                    BootToMenu();
                    Get<ButtonWithBrackets>(Menu, "optionsButton").OnClick();
                    var options = Object.FindObjectOfType<InGameMenuUI>();
                    Assert.False(options.applyButton.interactable);
                    options.language.value = Language.settings.availableLanguges.FindIndex(l => l == LanguageCode.RU);
                    Click(options.applyButton.gameObject);
                    Assert.Equal(LanguageCode.RU, PlayerProfile.LangCode);
                    Assert.Equal("Нажмите, чтобы начать", LC.T("Click_to_start"));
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
                Click((InGameMenuUI)Get<ControlModal>(panel, "inGameMenu"), "MainOptions/Close");
                Assert.False(panel.IsInGameMenuShown());
                Assert.False(R.game.scheduler.IsStopped());
            });
        }
    }
}
