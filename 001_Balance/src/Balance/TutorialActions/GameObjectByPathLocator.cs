/*
 * Finds an object with GameObject.Find by the serialized path, and logs a warning on failure only
 * when asked to.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public class GameObjectByPathLocator : GameObjectLocator
  {
    [SerializeField]
    public string path;


    public override GameObject Locate(bool warningIfNotFound = true)
    {
      var obj = GameObject.Find(path);
      // With warnings off, obj is null here too and is returned by the last line.
      if (!obj && warningIfNotFound)
      {
        Log.w("GameObject with path not found: {0}", path);
        return null;
      }
      return obj;
    }
  }
}
