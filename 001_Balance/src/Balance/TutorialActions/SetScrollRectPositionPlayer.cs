/*
 * Finds the object by path, takes the first ScrollRect on it or its children, and sets its
 * normalized position at once. If either lookup fails, an error is logged and nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Balance.TutorialActions
{
  public class SetScrollRectPositionPlayer : TutorialActionSimplePlayer<SetScrollRectPosition>
  {
    public override void PlayAction(SetScrollRectPosition action)
    {
      var obj = GameObject.Find(action.gameObjectPath);
      if (!obj)
      {
        Log.e("Game object not found while looking for ScrollRect. Path: {0}", action.gameObjectPath);
        return;
      }

      var scrollRect = obj.GetComponentInChildren<ScrollRect>();
      if (!scrollRect)
      {
        Log.e("ScrollRect not found in Game object at path: {0}", action.gameObjectPath);
        return;
      }

      scrollRect.normalizedPosition = action.position;
    }
  }
}
