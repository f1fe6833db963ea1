using System.Collections;
using System.Linq;
using Logs.Internal;


namespace Balance.TutorialActions
{
  public partial class WaitForWindowStartedPlayer
  {
    /// <summary>
    /// Waits until an active window whose class is named windowTypeName has started. UI input is
    /// blocked meanwhile unless doNotBlockInput is set.
    /// </summary>
    public override IEnumerator PlayAction(WaitForWindowStarted action)
    {
      if (!action.doNotBlockInput)
        Singleton<UIDisableInput>.Instance.DisableInput();
      while (!FindObjectsOfType<Control>().Any(w => w.GetType().Name == action.windowTypeName && w.IsStarted))
        yield return null;
      if (!action.doNotBlockInput)
        Singleton<UIDisableInput>.Instance.EnableInput();
    }
  }
}
