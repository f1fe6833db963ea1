/*
 * Names the scene that must become active before the tutorial continues.
 */
using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Wait/Scene")]
  public class WaitForScene : TutorialAction
  {
    public string sceneName;
  }
}
