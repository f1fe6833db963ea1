/*
 * Trigger condition that passes when the serialized achievement condition reports completion
 * through the SDK instance, whatever the character.
 */
namespace Balance
{
	using UnityEngine;

	public class AchCondition : ITriggerCondition
	{
		#region Fields

		[SerializeField]
		private Achievement.IAchCondition condition;

		#endregion

		#region Methods

		#region ITriggerCondition implementation

		public override bool CanTrigger(CharacterEntity character)
		{
			return this.condition.IsCompleted(SDK.Instance);
		}

		#endregion

		#endregion
	}
}
