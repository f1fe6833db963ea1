/*
 * Wraps a GameObject given at construction as a locator; Locate returns it and never warns.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public class DirectGameObject : GameObjectLocator
  {
    GameObject go;


    public DirectGameObject(GameObject go)
    {
      this.go = go;
    }

    public override GameObject Locate(bool warningIfNotFound = false)
    {
      return go;
    }
  }
}
