/*
 * Removes items from a character in one of three modes: all items, one random item not in
 * exceptItems, or a fixed list. A successful random removal puts the item into the hero's item
 * pool pouch and yields onRemoveAction.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	public class RemoveItemsAction : ICharacterModifyAction
	{
		[InspectorHideIf("random")]
		[SerializeField]
		bool removeAll;
		[InspectorHideIf("removeAll")]
		[SerializeField]
		bool random;
		[SerializeField]
		[InspectorShowIf("ShowOnRemoveAction")]
		ICharacterModifyAction onRemoveAction;
		[SerializeField]
		[InspectorShowIf("ShowOnRemoveAction")]
		Item[] exceptItems;
		[SerializeField]
		[InspectorHideIf("HideItems")]
		ItemInstance[] items;

		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			if (removeAll)
				context.Items.RemoveAll ();
			else if (random)
			{
				// Random removal is skipped entirely while a zone transition is pending.
				if (!SceneObj<GamePanel>.SceneInstance.NextZoneTransition)
				{
					if (RemoveRandomItems(context))
						yield return onRemoveAction;
				}
			}
			else
				context.Items.RemoveItems (items);
			
		}

		private bool RemoveRandomItems(CharacterEntity context)
		{
			var removedItem = context.Items.GetRandomItem(exceptItems);
			if (removedItem == null) return false;
			// The cast throws if the character's instance is not a Hero.
			var pool = ((Hero)context.Instance).ItemsPool;
			ItemsPoolComponent.PutInPouch(pool, removedItem);
			return true;
		}
		#endregion
		/// <summary>
		/// Inspector-only helpers that show the fixed item list or the random-mode fields to match
		/// the chosen mode.
		/// </summary>
		private bool HideItems
		{
			get
			{
				return removeAll || random;
			}
		}
		private bool ShowOnRemoveAction
		{
			get
			{
				return random && !removeAll;
			}
		}
	}
}
