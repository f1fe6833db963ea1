/*
 * Plays, in order, the actions of the first group whose conditions all hold, waiting for each
 * action to finish.
 */
using System.Collections;


namespace Balance.TutorialActions
{
  public class TutorialActionConditionalGroupsPlayer : TutorialActionPlayer<TutorialActionConditionalGroups>
  {
    public override IEnumerator PlayAction(TutorialActionConditionalGroups action)
    {
      if (action.groups == null)
        yield break;

      TutorialActionBase[] actions = null;
      foreach (var group in action.groups)
      {
        // A group with null conditions is taken as soon as it is reached, so later groups are
        // never checked; an empty conditions array also passes. With groups [false, null, true],
        // the null group plays.
        if (group.conditions == null)
        {
          // default group
          actions = group.actions;
          break;
        }

        var isMet = true;
        foreach (var condition in group.conditions)
        {
          if (!condition.IsMet)
          {
            isMet = false;
            break;
          }
        }
        if (isMet)
        {
          actions = group.actions;
          break;
        }
      }

      if (actions == null)
        yield break;
      foreach (var act in actions)
        yield return subActionPlayer.Play(act);
    }
  }
}
