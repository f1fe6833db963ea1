/*
 * Plays each contained action through the sub-action player and waits for it before starting the
 * next; a null array finishes at once.
 */
using System.Collections;


namespace Balance.TutorialActions
{
  public class TutorialActionGroupPlayer : TutorialActionPlayer<TutorialActionGroup>
  {
    public override IEnumerator PlayAction(TutorialActionGroup action)
    {
      if (action.actions != null)
        foreach (var act in action.actions)
          yield return subActionPlayer.Play(act);
    }
  }
}
