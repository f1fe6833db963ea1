/*
 * Finds an object by path suffix plus sibling index, then can narrow the result level by level
 * through a chain of sub-locators. Each sub-locator searches only the direct children of the
 * object matched one level up.
 */
using System.Collections.Generic;

using UnityEngine;
using UniLinq;


namespace Balance.TutorialActions
{
  public class GameObjectByPathAndSiblingIndexLocator : GameObjectByPathLocator
  {
    [SerializeField]
    protected int siblingIndex;
    [SerializeField]
    protected GameObjectByPathAndSiblingIndexLocator subLocator;


    public override GameObject Locate(bool warningIfNotFound = true)
    {
      return LocateImpl(this, warningIfNotFound, Object.FindObjectsOfType<Transform>());
    }

    static GameObject LocateImpl(GameObjectByPathAndSiblingIndexLocator locator, bool warningIfNotFound,
                                 IEnumerable<Transform> transforms)
    {
      foreach (var t in transforms)
      {
        if (t.gameObject.GetHierarchyPath().EndsWith(locator.path) && t.GetSiblingIndex() == locator.siblingIndex)
        {
          if (locator.subLocator == null)
            return t.gameObject;

          // Enumerating a Transform yields its direct children. Only the first matching parent is
          // descended into: if none of its children match, null comes back without other parents
          // being tried, and only the innermost locator logs.
          return LocateImpl(locator.subLocator, warningIfNotFound, t.Cast<Transform>());
        }
      }

      if (warningIfNotFound)
        Log.w("GameObject with path and sibling index not found: {0} ({1})", locator.path, locator.siblingIndex);

      return null;
    }
  }
}
