/*
 * Toggles carrying. A character with empty hands picks up its active task's holder through that
 * holder's locator component and attaches it to the named bone. A character that already carries
 * something drops it.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using UniLinq;

namespace Balance
{
	public class CarryAction : ICharacterModifyAction
	{
		public CarryAction()
		{
		}

		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{

			if (context.Instance.Carried == null)
			{
				// This branch needs an active task whose holder has an instance game object.
				var taskHolderLocators = context.ActiveTask.TaskHolder.InstanceGameObject.GetComponent<ITaskLocatorHolder> ();
				context.Instance.Carry(taskHolderLocators, boneToAttach);
			}
			else
			{
				context.Instance.Drop (90);
			}
			yield break;
		}

		#endregion

		[SerializeField]
		string boneToAttach;
	}
}
