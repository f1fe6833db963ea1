/*
 * Data for waiting until a window, named by its type name, closes, optionally with input blocked.
 */
using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Wait/Window Closed")]
  public class WaitForWindowClosed : TutorialAction
  {
    public bool blockInput;
    public string windowTypeName;
  }
}
