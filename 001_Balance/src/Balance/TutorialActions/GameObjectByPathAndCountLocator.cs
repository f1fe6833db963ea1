/*
 * Picks one of several scene objects whose hierarchy path ends with the inherited path, using
 * count as a zero-based index into those matches.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public class GameObjectByPathAndCountLocator : GameObjectByPathLocator
  {
    [SerializeField]
    protected int count;


    public override GameObject Locate(bool warningIfNotFound = true)
    {
      var index = 0;
      foreach (var i in Object.FindObjectsOfType<GameObject>())
      {
        if (i.GetHierarchyPath().EndsWith(path))
        {
          // count 1 returns the second match, in the order FindObjectsOfType yields objects.
          if (index == count)
            return i;
          ++index;
        }
      }

      if (warningIfNotFound)
        Log.w("GameObject with path and count not found: {0} ({1})", path, count);

      return null;
    }
  }
}
