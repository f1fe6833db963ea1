/*
 * Adds each listed task to the character's restricted tasks under the text key, or removes it from
 * them, depending on restrict, which defaults to true.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Restrict Tasks Action")]
	public class RestrictedTasksAction : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			foreach (var task in tasks)
			{
				if (restrict)
				{
					context.AddRestrictedTask(task, textKey);
				}
				else
				{
					context.RemoveRestrictedTask(task, textKey);
				}
			}
			yield break;
		}
		#endregion
		[SerializeField]
		Task[] tasks;
		[SerializeField]
		string textKey;
		[SerializeField]
		bool restrict = true;
	}

}
