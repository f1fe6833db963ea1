/*
 * Changes the critical health modifier of the character or its active task's holder. Simple mode
 * scales the modifier by a factor from 0.1 to 1. Complex mode applies Plus, Minus, Multiple,
 * Divide or Set with a value. Freeze instead sets the entity's FreezeCriticalHealth flag and
 * leaves the modifier as it was.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Change Critical Health Consumption Action")]
	public class ChangeCriticalHealthConsumptionAction : ICharacterModifyAction
	{
		enum Operation
		{
			Plus,
			Minus,
			Multiple,
			Divide,
			Set,
			Freeze
		}

		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			context = applyOnHolder ? (CharacterEntity)context.ActiveTask.TaskHolder : context;
			var what = context.criticalHealthModifier;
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
				case Operation.Freeze:
					context.FreezeCriticalHealth = freeze;
					// Returns before the write-back below, so Freeze never touches
					// criticalHealthModifier.
					yield break;
				}
			}
			else
			{
				var modifier = context.criticalHealthModifier;
				// Example: modifier 1.5 and factor 0.5 give 3 on increase and 0.75 on decrease.
				what = increase ? modifier / consumptionMultiplier : modifier * consumptionMultiplier;
			}
			context.criticalHealthModifier = what;
			yield break;
		}

		#endregion

		[InspectorHideIf ("complex")]
		[SerializeField]
		bool increase;
		[SerializeField]
		bool complex;
		[InspectorShowIf ("complex")]
		[SerializeField]
		Operation operation;
		[InspectorShowIf ("ShowValue")]
		[SerializeField]
		float value;
		[InspectorShowIf ("operation", Operation.Freeze)]
		[SerializeField]
		bool freeze;
		[SerializeField]
		bool applyOnHolder;
		/// <summary>
		/// Inspector-only helper: the value field is shown in complex mode except for Freeze, which
		/// uses the freeze flag instead.
		/// </summary>
		bool ShowValue
		{
			get
			{
				return complex && operation != Operation.Freeze;
			}
		}
		/// <summary>
		/// With the factor at 1 or below, dividing never lowers a positive modifier and multiplying
		/// never raises it.
		/// </summary>
		[InspectorRange (0.1f, 1f)]
		[InspectorHideIf ("complex")]
		[SerializeField]
		float consumptionMultiplier = 1f;
	}
}
