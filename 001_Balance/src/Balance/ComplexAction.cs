/*
 * Groups character actions into one: a serialized array plus a list filled at runtime through
 * AddAction. Handle runs none of them itself but returns them all, array first, for the caller to
 * process. Cancel walks the same combined sequence and forwards cancellation to each child that
 * supports it, yielding the follow-up actions those children produce.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using UniLinq;

namespace Balance
{
	public class ComplexAction : ICharacterModifyAction, ICharacterModifyActionCancel
	{
		public ComplexAction()
		{
		}

		/// <summary>
		/// Wraps a single action into the serialized array.
		/// </summary>
		public ComplexAction(ICharacterModifyAction action)
		{
			if (actions == null)
			{
				actions = new ICharacterModifyAction[] {action};
			}
			else
			{
				System.Array.Resize(ref actions, actions.Length + 1);
				actions [actions.Length - 1] = action;
			}
		}

		public ComplexAction(IEnumerable<ICharacterModifyAction> newActions)
		{
			// newActions is enumerated twice, once to count and once to copy, so it must give the
			// same items both times.
			var additionalCount = newActions.Count();
			var startsFrom = actions != null ? actions.Length : 0;
			if (actions == null)
			{
				actions = new ICharacterModifyAction[additionalCount];
			}
			else
			{
				System.Array.Resize(ref actions, actions.Length + additionalCount);
			}

			foreach (var action in newActions)
			{
				actions [startsFrom++] = action;
			}
		}



		#region ICharacterModifyAction implementation

		/// <summary>
		/// Null when neither collection is set, so callers substitute an empty array.
		/// </summary>
		IEnumerable<ICharacterModifyAction> AllActions
		{
			get
			{
				if (customActions != null)
				{
					if (actions == null)
						return customActions;
					return actions.Concat(customActions);
				}
				return actions;
			}
		}

		/// <summary>
		/// Runtime additions go to customActions and leave the serialized array unchanged.
		/// </summary>
		public void AddAction(ICharacterModifyAction action)
		{
			if (customActions == null)
			{
				customActions = new List<ICharacterModifyAction>();
			}
			customActions.Add(action);
		}

		public void AddActions(IEnumerable<ICharacterModifyAction> actions)
		{
			foreach (var action in actions)
			{
				AddAction(action);
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			// Null entries are skipped, so they add no lines.
			foreach (var action in AllActions ?? new ICharacterModifyAction[0])
			{
				if (action != null)
					sb.AppendLine(action.ToString());
			}
			if (sb.Length > 0)
			{
				// Strips the final line ending added by AppendLine.
				sb.Remove(sb.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
			}
			return string.Format("[ComplexAction: {0}]", sb.ToString());
		}

		public IEnumerable<ICharacterModifyAction> Actions
		{
			get
			{
				return actions;
			}
		}

		public IEnumerable<ICharacterModifyAction> CustomActions
		{
			get
			{
				return customActions;
			}
		}

		/// <summary>
		/// This method is not an iterator: it returns the child actions themselves, for the caller
		/// to handle in order.
		/// </summary>
		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			return AllActions ?? new ICharacterModifyAction[0];
		}

		/// <summary>
		/// Builds the same order as AllActions, but falls back to an empty array instead of null.
		/// </summary>
		public IEnumerable<ICharacterModifyAction> Cancel (CharacterEntity context)
		{
			IEnumerable<ICharacterModifyAction> allActions = null;
			if (customActions != null)
			{
				if (actions == null)
				{
					allActions = customActions;
				}
				else
				{
					allActions = actions.Concat(customActions);
				}
			}
			else
				allActions = actions ?? new ICharacterModifyAction[0];
			foreach (var action in allActions)
			{
				// Children without cancel support are skipped silently.
				var actionCanceller = action as ICharacterModifyActionCancel;
				if (actionCanceller != null)
				{
					foreach (var subAction in actionCanceller.Cancel(context))
					{
						yield return subAction;
					}
				}
			}
		}

		#endregion

		[SerializeField]
		ICharacterModifyAction[] actions;
		/// <summary>
		/// Serialized but hidden from the inspector, because it holds only actions added in code.
		/// </summary>
		[HideInInspector][SerializeField] List<ICharacterModifyAction> customActions;
	}
}
