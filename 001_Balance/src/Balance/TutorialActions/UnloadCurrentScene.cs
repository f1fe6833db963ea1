/*
 * A parameterless step that unloads the active scene, listed under the inspector's Scene menu.
 */
using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Scene/Unload Current")]
  public class UnloadCurrentScene : TutorialAction
  {
  }
}
