/*
 * Removes each listed item from the character's addiction items and yields no follow-up actions.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{

	[InspectorDropdownName("Remove Item Addiction")]
	public class RemoveItemAddiction : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			foreach (var addiction in addictions)
			{
				context.AddictionItems.Remove(addiction);
			}
			yield break;
		}

		#endregion
		[SerializeField]
		Item[] addictions;
	}
}
