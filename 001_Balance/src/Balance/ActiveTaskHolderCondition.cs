/*
 * Passes when the character's active task holder is kept by the serialized selector; a missing
 * task or selector fails.
 */
namespace Balance
{
	using System.Linq;

	using UnityEngine;

	public class ActiveTaskHolderCondition : ITriggerCondition
	{
		#region Methods

		#region ITriggerCondition implementation

		public override bool CanTrigger(CharacterEntity character)
		{
			if (character.ActiveTask == null || this.selector == null)
			{
				return false;
			}

			// The one holder is wrapped in a one-item sequence; any result means the selector kept
			// it.
			return this.selector.GetTaskHolders(Enumerable.Repeat(character.ActiveTask.TaskHolder, 1)).Any();
		}

		#endregion

		#endregion

		#region Properties

		[SerializeField]
		private ITaskHolderSelector selector;

		#endregion
	}
}
