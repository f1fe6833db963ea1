/*
 * Yields mainAction when every rule can trigger for the character, and alternativeAction
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

namespace Balance
{
	public class IfElseCharacterAction : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// All returns true for an empty rules array, so having no rules selects mainAction.
			if (rules.All(r => r.CanTrigger(context)))
			{
				yield return mainAction;
			}
			else
			{
				yield return alternativeAction;
			}
		}
		#endregion
		[SerializeField]
		ITriggerCondition[] rules;
		[SerializeField]
		ICharacterModifyAction mainAction;
		[SerializeField]
		ICharacterModifyAction alternativeAction;
	}
}
