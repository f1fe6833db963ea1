/*
 * Turns each configured task on or off for the character. When allowing, it can limit the task to
 * holders picked by a selector from all world props, or to the holder the character is carrying.
 * It returns no follow-up actions.
 */
using System.Collections.Generic;
using FullInspector;
using UniLinq;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Allow Tasks Action")]
	public class AllowTasksAction : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			foreach (var task in tasks)
			{
				if (allow)
				{
					// The list stays null when neither limit is set. forSelectedTaskHoldersOnly
					// takes precedence over forCarriedHolder.
					List<ITaskHolder> ths = null;
					if (forSelectedTaskHoldersOnly)
					{
						ths = selector.GetTaskHolders(R.game.env.world.AllPropsAsHolders).ToList();
					} else if (forCarriedHolder)
					{
						ths = new List<ITaskHolder>();
						ths.Add(context.Instance.Carried.Holder);
					}
					

					context.AddAllowedTask(task, textKey, ths);
				}
				else
				{
					context.RemoveAllowedTask(task, textKey);
				}
			}
			// Handle is an iterator, so none of the changes above happen until the caller
			// enumerates its result.
			yield break;
		}

		#endregion
		[SerializeField]
		Task[] tasks;
		[SerializeField]
		string textKey;
		[SerializeField]
		bool forSelectedTaskHoldersOnly;
		[InspectorShowIf("forSelectedTaskHoldersOnly")]
		[SerializeField]
		ITaskHolderSelector selector;
		[InspectorHideIf("forSelectedTaskHoldersOnly")]
		[SerializeField]
		bool forCarriedHolder;
		[SerializeField]
		bool allow = true;
	}

}
