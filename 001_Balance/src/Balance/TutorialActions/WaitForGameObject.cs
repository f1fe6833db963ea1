/*
 * Names a locator whose object must exist before the tutorial continues.
 */
using UnityEngine;

using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Wait/GameObject")]
  public class WaitForGameObject : TutorialAction
  {
    public GameObjectLocator gameObjectLocator;
  }
}
