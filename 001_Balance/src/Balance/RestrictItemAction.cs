/*
 * Adds or lifts item restrictions on a character, keyed by item, using the configured restriction
 * infos.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Restrict Using Item")]
	public class RestrictItemAction : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			foreach (var item in items)
			{
				// Restricting an item that is already restricted keeps its existing info. Lifting
				// a restriction that is absent does nothing.
				if (context.RestrictedItems.ContainsKey(item.item))
				{
					if (!restrict)
					{
						context.RestrictedItems.Remove(item.item);
					}
				}
				else
				{
					if (restrict)
					{
						context.RestrictedItems.Add(item.item, item);
					}
				}
			}
			yield break;
		}

		#endregion
		[SerializeField]
		ItemRestrictionInfo[] items;
		[SerializeField]
		bool restrict = true;
	}
}
