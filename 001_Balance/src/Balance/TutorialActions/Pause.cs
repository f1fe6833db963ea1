/*
 * Holds a timed wait, optionally at zero time scale and with UI input blocked, plus sub-actions
 * played after the wait.
 */
using System.Collections.Generic;

using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Wait/Pause")]
  public class Pause : TutorialAction, ITutorialActionsContainer
  {
    public float seconds;
    public bool zeroTimeScale;
    public bool blockUI;
    public TutorialActionBase[] actions;

    IEnumerable<TutorialActionBase> ITutorialActionsContainer.subActions { get { return actions; } }
  }
}
