/*
 * Moves the character to the first interaction point of its active task's holder and gives it that
 * point's rotation.
 */
using System.Collections.Generic;

namespace Balance
{
	public class TeleportCharacterToInteractionPoint : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// Nothing happens without an active task. A holder with no points logs an error
			// instead.
			if (context.ActiveTask == null)
				yield break;
			var points = context.ActiveTask.TaskHolder.points;
			if (points.Length == 0)
			{
				LogModule<LogModuleConfigs.Global>.e("No active interaction points.");
				yield break;
			}
			var point = points[0];
			context.Instance.TeleportTo(point.transform.position, false);
			context.Instance.transform.localEulerAngles = point.transform.eulerAngles;
				
		}
		#endregion
	}
}
