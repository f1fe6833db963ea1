/*
 * Balance asset exposing a list of TargetStoryQuest items that outside code can read but not
 * replace.
 */
using System.Collections.Generic;

namespace Balance
{
	public class ObjectivesList : BalanceObject<ObjectivesList>
	{
		public List<TargetStoryQuest> Items { get; private set; }
	}
}
