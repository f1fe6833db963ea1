using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Change Task Lighter Radius")]
	public class ChangeTaskLighterRadius : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			// This sets the radius outright rather than adding to it.
			context.TaskLighterRadius = radius;
			yield break;
		}

		#endregion

		[SerializeField]
		float radius;
	}
}
