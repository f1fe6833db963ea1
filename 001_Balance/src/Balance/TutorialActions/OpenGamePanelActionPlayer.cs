/*
 * Guides the player to a button in the game panel's dropdown by chaining smaller actions through
 * the sub-action player, and waits for each one before starting the next. It returns to the main
 * menu when the right panel is hidden, opens the dropdown if it is closed, and then highlights the
 * chosen button. Any speech stays visible across all of these steps.
 */
using System.Collections;

using UnityEngine;

using Balance.TutorialActions;


namespace Balance.TutorialActions
{
  public class OpenGamePanelActionPlayer : TutorialActionPlayer<OpenGamePanelAction>
  {
    public override IEnumerator PlayAction(OpenGamePanelAction action)
    {
      PersonageSayControl speechObj = null;
      if (action.speech != null && action.speech.hero)
      {
        speechObj = Scene.Instantiate(B.res.tutorials.personageSayControlPrefab.asset);
        speechObj.Init(action.speech);
      }

      var rightPanelTransform = Scene.ActiveScene.transform.Find("GamePanel/right");
      // A missing right panel skips this step; only a panel that exists but is inactive triggers
      // the trip to the main menu.
      if (rightPanelTransform && rightPanelTransform.gameObject && !rightPanelTransform.gameObject.activeInHierarchy)
      {
        // go to main menu
        yield return subActionPlayer.Play(new GoToMainMenuAction());
      }

      var mainMenuTopButtonsGroup = new GameObjectByPathLocator() { path = "GamePanel/right/arrow_up" };
      var mainMenuTopButtonsGroupObj = mainMenuTopButtonsGroup.Locate(false);
      // An absent or inactive up arrow is taken to mean the menu is closed. Locate(false) keeps
      // this expected miss out of the log.
      if (!mainMenuTopButtonsGroupObj || !mainMenuTopButtonsGroupObj.activeInHierarchy)
      {
        // highlight main menu open dropdown menu button
        var highlightDropdownAction = new HighlightAction()
        {
          target = new SceneUIButtonLocator()
          {
            gameObjectLocator = new GameObjectByPathLocator() { path = "GamePanel/right/DropdownMenu" }
          },
          pointerAngle = -90f, // show pointer to the right
        };
        yield return subActionPlayer.Play(highlightDropdownAction);
        // wait for menu animation
        yield return subActionPlayer.Play(new Pause() { blockUI = true, seconds = 0.4f });
      }

      // highlight button in the menu
      var highlightButtonAction = new HighlightAction()
      {
        target = new SceneUIButtonLocator()
        {
          gameObjectLocator = new GameObjectByPathLocator() { path = "GamePanel/right/dropdown/" + action.target }
        },
        pointerAngle = 90f, // show pointer to the left
      };

      // The enum's name forms the last path part, so Target.Mail looks for
      // GamePanel/right/dropdown/Mail.
      yield return subActionPlayer.Play(highlightButtonAction);

      if (speechObj)
        speechObj.Hide();
    }
  }
}
