/*
 * Scales the character's speed modifier by a factor from 0.1 to 1. Multiplying by the factor slows
 * the character and dividing by it speeds the character up.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

namespace Balance
{
	[InspectorDropdownName("Change Character speed")]
	public class ChangeSpeedAction : ICharacterModifyAction
	{
		enum ChangeType
		{
			Increase,
			Decrease
		}

		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			var modifier = context.speedModifier;
			// Example: modifier 1 and factor 0.5 give 0.5 on Decrease and 2 on Increase.
			context.speedModifier = changeType == ChangeType.Decrease ? modifier * speedMultiplier : modifier / speedMultiplier;
			yield break;
		}

		#endregion

		[SerializeField]
		ChangeType changeType;
		[InspectorRange (0.1f, 1f)]
		[SerializeField]
		float speedMultiplier = 1f;
	}
}
