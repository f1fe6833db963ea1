/*
 * Returns the object at zero-based position count among all objects carrying the tag, in the order
 * FindGameObjectsWithTag returns them.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public class GameObjectByTagAndCountLocator : GameObjectByTagLocator
  {
    [SerializeField]
    protected int count;


    public override GameObject Locate(bool warningIfNotFound = true)
    {
      var objs = GameObject.FindGameObjectsWithTag(tag);
      // For example, three tagged objects and count 3 fall through to null.
      if (objs.Length > count)
        return objs[count];

      if (warningIfNotFound)
        Log.w("GameObject with tag and count not found: {0}", tag, count);

      return null;
    }
  }
}
