/*
 * Registers a player for HighlightQuest whose coroutine ends immediately, so the step completes
 * with no visible effect.
 */
using System.Collections;

using HighlightingSystem;

using Balance;
using Balance.TutorialActions;


namespace Balance.TutorialActions
{
  public class HighlightQuestPlayer : TutorialActionPlayer<HighlightQuest>
  {
    public override IEnumerator PlayAction(HighlightQuest action)
    {
      yield break;
    }
  }
}
