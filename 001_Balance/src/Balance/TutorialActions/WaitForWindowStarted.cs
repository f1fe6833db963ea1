/*
 * Data for waiting until a window, named by its type name, starts, with a switch to leave input
 * unblocked.
 */
using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Wait/Window Started")]
  public class WaitForWindowStarted : TutorialAction
  {
    public bool doNotBlockInput;
    public string windowTypeName;
  }
}
