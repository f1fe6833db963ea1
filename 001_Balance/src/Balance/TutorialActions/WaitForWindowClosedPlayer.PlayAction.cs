using System.Collections;
using System.Linq;
using Logs.Internal;


namespace Balance.TutorialActions
{
  public partial class WaitForWindowClosedPlayer
  {
    /// <summary>
    /// Waits until no active window whose class is named windowTypeName is left; with none open it
    /// ends at once. With blockInput, UI input is blocked meanwhile.
    /// </summary>
    public override IEnumerator PlayAction(WaitForWindowClosed action)
    {
      if (action.blockInput)
        Singleton<UIDisableInput>.Instance.DisableInput();
      while (FindObjectsOfType<Control>().Any(w => w.GetType().Name == action.windowTypeName))
        yield return null;
      if (action.blockInput)
        Singleton<UIDisableInput>.Instance.EnableInput();
    }
  }
}
