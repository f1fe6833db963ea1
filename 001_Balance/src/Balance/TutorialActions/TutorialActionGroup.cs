/*
 * Bundles actions played in sequence, and exposes the same array as sub-actions for code that
 * walks containers.
 */
using System.Collections.Generic;

using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Utils/Tutorial Action Group")]
  public class TutorialActionGroup : TutorialAction, ITutorialActionsContainer
  {
    public TutorialActionBase[] actions;


    IEnumerable<TutorialActionBase> ITutorialActionsContainer.subActions { get { return actions; } }
  }
}
