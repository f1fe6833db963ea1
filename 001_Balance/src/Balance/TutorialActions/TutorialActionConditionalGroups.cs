/*
 * Data for choosing among groups of actions by UI conditions.
 */
using System.Collections.Generic;

using FullInspector;
using Balance.TutorialUIConditions;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Utils/Tutorial Action Conditional Groups")]
  public class TutorialActionConditionalGroups : TutorialAction, ITutorialActionsContainer
  {
    public ConditionalGroup[] groups;


    public class ConditionalGroup
    {
      public TutorialUIConditionBase[] conditions;
      public TutorialActionBase[] actions;
    }


    IEnumerable<TutorialActionBase> ITutorialActionsContainer.subActions
    {
      // Lists every action from every group, whatever the conditions, skipping null action arrays
      // and null entries. A null groups array yields nothing.
      get
      {
        if (groups == null)
          yield break;

        foreach (var group in groups)
        {
          if (group.actions == null)
            continue;

          foreach (var action in group.actions)
          {
            if (action == null)
              continue;

            yield return action;
          }
        }
      }
    }
  }
}
