/*
 * A StoryQuest variant that always reports itself as hidden and without choices.
 */
namespace Balance
{
	public class StoryEvent : StoryQuest
	{
		public override bool Hidden
		{
			get
			{
				return true;
			}
		}

		public override bool HasChoises
		{
			get
			{
				return false;
			}
		}
	}
}
