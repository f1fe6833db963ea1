/*
 * Each check builds a new condition from the getter in the game environment and returns its IsMet.
 */
namespace Balance
{
	using UnityEngine;

	public class Bridge_IConditionGetter : ITriggerCondition
	{
		public IConditionGetter condition;

		/// <inheritdoc />
		public override bool CanTrigger(CharacterEntity character)
		{
			var c = this.condition.Create(R.game.env);
			return c.IsMet;
		}
	}
}
