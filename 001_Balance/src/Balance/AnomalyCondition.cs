/*
 * Passes when the character's hero flag differs from isAnomaly, so with isAnomaly set only
 * non-heroes pass.
 */
namespace Balance
{
	using UnityEngine;

	public class AnomalyCondition : ITriggerCondition
	{
		[SerializeField]
		private bool isAnomaly;

		/// <inheritdoc />
		public override bool CanTrigger(CharacterEntity character)
		{
			return character.Description.IsHero != this.isAnomaly;
		}
	}
}
