/*
 * Balance asset grouping story quests and story events in separate arrays.
 */
namespace Balance
{
	public class StoryList : BalanceObject<StoryList>
	{
		public StoryQuest[] quests;

		public StoryEvent[] events;
	}
}
