/*
 * Changes the cooling rate modifier of the character, or of its active task's holder when
 * applyOnHolder is set. Simple mode divides the modifier (increase) or multiplies it (decrease) by
 * a factor between 0.1 and 1. Complex mode applies one chosen operation with a free value. The
 * result is written back when the returned sequence is enumerated.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Change Cooling Rate Modifier Action")]
	public class ChangeCoolingRateModifierAction : ICharacterModifyAction
	{
		enum Operation
		{
			Plus,
			Minus,
			Multiple,
			Divide,
			Set
		}

		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			// The explicit cast throws if the holder is not a CharacterEntity, and an active task
			// is required.
			context = applyOnHolder ? (CharacterEntity)context.ActiveTask.TaskHolder : context;
			var what = context.coolingRateModifier;
			if (complex)
			{
				switch (operation)
				{
				case Operation.Divide:
					what /= value;
					break;
				case Operation.Minus:
					what -= value;
					break;
				case Operation.Multiple:
					what *= value;
					break;
				case Operation.Plus:
					what += value;
					break;
				case Operation.Set:
					what = value;
					break;
				}
			}
			else
			{
				var modifier = context.coolingRateModifier;
				// Example: modifier 2 and factor 0.5 give 4 when increasing and 1 when decreasing.
				// Factor 1 leaves the modifier unchanged.
				what = increase ? modifier / coolingRateModifier : modifier * coolingRateModifier;
			}
			context.coolingRateModifier = what;
			yield break;
		}

		#endregion

		[InspectorHideIf ("complex")]
		[SerializeField]
		bool increase;
		[SerializeField]
		bool complex;
		[InspectorShowIf("complex")]
		[SerializeField]
		Operation operation;
		[InspectorShowIf("complex")]
		[SerializeField]
		float value;
		[SerializeField]
		bool applyOnHolder;
		[InspectorHideIf ("complex")]
		[InspectorRange (0.1f, 1f)]
		[SerializeField]
		float coolingRateModifier = 1f;
	}
}
