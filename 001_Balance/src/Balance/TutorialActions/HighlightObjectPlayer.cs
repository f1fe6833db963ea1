/*
 * Highlights a located object by covering the screen with an input blocker, and waits until the
 * blocker's button is clicked. It can also point an arrow at the object and show a speaking
 * character. The back button stays disabled for the whole wait, and everything created is removed
 * once the click arrives.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Balance.TutorialActions;


namespace Balance.TutorialActions
{
  public class HighlightObjectPlayer : TutorialActionPlayer<HighlightObject>
  {
    public override IEnumerator PlayAction(HighlightObject action)
    {
      // When the target is not an object locator, the action finishes at once with no effect.
      if (action.target is GameObjectLocator)
      {
        GameObjectLocator objLocator = (GameObjectLocator)action.target;
        GameObject target = objLocator.Locate(true);
        if (!target)
          yield break;

        GameObject blocker = Scene.Instantiate(B.res.tutorials.inputBlocker.asset);

        GameObject pointer = null;
        if (!action.doNotShowPointer)
        {
          pointer = Scene.Instantiate(B.res.tutorials.arrowPrefab.asset);
          // Turning masking off stops masks around the target from clipping the arrow.
          foreach (var graphics in pointer.GetComponentsInChildren<MaskableGraphic>())
            graphics.maskable = false;
          // Parenting to the target first makes the offset and angle apply in the target's local
          // space. The canvas update settles the layout before the arrow moves under the blocker
          // with its world position kept.
          pointer.SetParent(target);
          pointer.GetComponent<RectTransform>().localPosition = new Vector3(action.pointerOffset.x, action.pointerOffset.y);
          pointer.GetComponent<RectTransform>().Rotate(0.0f, 0.0f, action.pointerAngle);
          Canvas.ForceUpdateCanvases();
          // move the pointer to the blocker
          pointer.transform.SetParent(blocker.transform, true);
        }

        Button blockerButton = blocker.GetComponentInChildren<Button>();
        var clicked = false;
        UnityAction onClickAction = () => { clicked = true; };
        blockerButton.onClick.AddListener(onClickAction);

        // disable back button because it can close some modal window
        AndroidBackButtonManager.Instance.DisableBackButton();

        PersonageSayControl speechObj = null;
        if (action.speech != null && action.speech.hero)
        {
          speechObj = Scene.Instantiate(B.res.tutorials.personageSayControlPrefab.asset);
          speechObj.Init(action.speech);
        }

        // Polled once per frame; the listener's closure sets the flag.
        while (!clicked)
          yield return null;

        if (speechObj)
          speechObj.Hide();

        AndroidBackButtonManager.Instance.EnableBackButton();
        blockerButton.onClick.RemoveListener(onClickAction);

        if (!action.doNotShowPointer)
          Object.Destroy(pointer);
        Object.Destroy(blocker);
      }
    }
  }
}
