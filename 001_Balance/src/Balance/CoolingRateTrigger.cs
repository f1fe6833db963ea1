/*
 * Passes when Warmth is above room temperature and temperatureDecrease is set, or Warmth is not
 * above it and the flag is clear.
 */
namespace Balance
{
	using UnityEngine;

	public class CoolingRateTrigger : ITriggerCondition
	{
		[SerializeField]
		private bool temperatureDecrease;

		/// <inheritdoc />
		public override bool CanTrigger(CharacterEntity character)
		{
			var room = character.EnvironmentTemperature;
			var charTemp = character.stats[StatType.Warmth].value;
			return charTemp > room == this.temperatureDecrease;
		}
	}
}
