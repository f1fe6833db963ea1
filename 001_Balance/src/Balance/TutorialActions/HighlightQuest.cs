/*
 * Data for a quest highlight step: the quest and an optional speech, listed in the inspector's
 * Highlight menu.
 */
using Balance;
using Balance.TutorialActions;
using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Highlight/[QuestWindow] Quest")]
  public class HighlightQuest : TutorialAction
  {
    public Quest quest;
    public Speech speech;
  }
}
