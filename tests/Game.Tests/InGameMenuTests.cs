/*
 * Checks the in-game menu in the world: Escape and the bound menu key open and close it through
 * InputController, and Exit with Yes saves and asks for the main menu scene.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The in-game menu in the world: Esc or the menu key through InputController, and
    /// the exit with save back to the main menu.</summary>
    public class InGameMenuTests
    {
        private static InGameMenuUI Menu()
        {
            // The menu is the panel's private inGameMenu field, read as a ControlModal and cast to
            // InGameMenuUI.
            return (InGameMenuUI)Get<ControlModal>(SceneObj<GamePanel>.SceneInstance, "inGameMenu");
        }

        [Fact]
        public void EscOpensAndClosesTheMenuAndTheMenuKeyOpensIt()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(2);
                Tap(KeyCode.Escape);
                Assert.True(Menu().gameObject.activeSelf);
                Assert.True(SceneObj<GamePanel>.SceneInstance.IsInGameMenuShown());
                // While the menu is open the scheduler is stopped, and the main options and the
                // exit button are shown.
                Assert.True(R.game.scheduler.IsStopped());
                Assert.True(Menu().mainOptions.activeSelf);
                Assert.True(Menu().exitButton.activeSelf);

                Tap(KeyCode.Escape);
                Assert.False(Menu().gameObject.activeSelf);
                Assert.False(R.game.scheduler.IsStopped());

                // Opens the menu with the primary key bound to the Menu action in the player
                // profile instead of Escape.
                Tap(PlayerProfile.GetKeys()[PlayerProfile.Keys.Menu].primary);
                Assert.True(Menu().gameObject.activeSelf);
            });
        }

        [Fact]
        public void ExitSavesAndReturnsToTheMainMenu()
        {
            MainThread.Run(() =>
            {
                // The menu scene is registered so that the scene request made on exit can be
                // resolved. RequestedScenes is taken before Exit so it records only that request.
                EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
                WorldSessionTests.StartWorld();
                Frames(2);
                try
                {
                    Tap(KeyCode.Escape);
                    var requested = RequestedScenes();
                    Click(Menu(), "Exit");
                    var box = MessageBox(out string message);
                    // The confirmation box carries the message key, not translated text.
                    Assert.Equal("opt_dialog_exit_message", message);
                    Click(box, "Yes");
                    Frames(2);
                    Assert.True(GameSessionControllersAggregator.SaveExist);
                    Assert.Equal(new[] { MenuScene.Name }, requested);
                }
                finally
                {
                    // Removes the saved world so later tests do not find a save.
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
