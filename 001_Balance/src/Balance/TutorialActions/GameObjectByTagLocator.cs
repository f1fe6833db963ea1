/*
 * Locates one object by tag through FindGameObjectWithTag and warns when nothing is found and
 * warnings are on. Derived locators reuse the tag field.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public class GameObjectByTagLocator : GameObjectLocator
  {
    [SerializeField]
    protected string tag;


    public override GameObject Locate(bool warningIfNotFound = true)
    {
      var obj = GameObject.FindGameObjectWithTag(tag);
      if (!obj && warningIfNotFound)
      {
        Log.w("GameObject with tag not found: {0}", tag);
        return null;
      }
      return obj;
    }
  }
}
