/*
 * Changes the durability of the least durable matching item the character holds, by a percentage
 * of that item's maximum durability.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UniLinq;

namespace Balance
{

	[InspectorDropdownName("Change Equipment Durability")]
	public class ChangeEquipmentDurability : ICharacterModifyAction
	{

		public Item item;
		public double deltaPercent;

		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			var minDurabilityItem = context.Items.ReadableItems.Where (i => i.item == item).FindMin (i => i.Durability);
			// If the character has none of the requested item, an error is logged and nothing
			// changes.
			if (minDurabilityItem == null)
			{
				LogModule<LogModuleConfigs.Global>.e ("ChangeEquipmentDurability : Can't find requested item {0}", item.name);
				yield break;
			}
			// Example: maxDurability 200 and deltaPercent -25 give -50. A positive percent adds
			// durability.
			var durabilityValue = minDurabilityItem.item.maxDurability * deltaPercent / 100;
			minDurabilityItem.Durability += durabilityValue;
			yield break;
		}

		#endregion
	}
}
