/*
 * Among the objects with the tag, returns the first whose transform sits at the given position
 * under its parent, or null with an optional warning.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public class GameObjectByTagAndSiblingIndexLocator : GameObjectByTagLocator
  {
    [SerializeField]
    protected int siblingIndex;


    public override GameObject Locate(bool warningIfNotFound = true)
    {
      var objs = GameObject.FindGameObjectsWithTag(tag);
      // When several tagged objects share the sibling index, array order decides which one is
      // returned.
      foreach (var o in objs)
        if (o.transform.GetSiblingIndex() == siblingIndex)
          return o;

      if (warningIfNotFound)
        Log.w("GameObject with tag and sibling index not found: {0}", tag, siblingIndex);

      return null;
    }
  }
}
