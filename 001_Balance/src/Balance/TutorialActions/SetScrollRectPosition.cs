/*
 * Data for setting the normalized position, from 0 to 1 on each axis, of a ScrollRect on an object
 * found by path.
 */
using UnityEngine;
using UnityEngine.UI;

using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("GameObject/Set ScrollRect Position")]
  public class SetScrollRectPosition : TutorialAction
  {
    public string gameObjectPath;
    public Vector2 position;
  }
}
