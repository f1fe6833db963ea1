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
			// This sets the radius outright rather than adding to it. The entity keeps it for the
			// next load; a hero's lighter takes it now.
			context.TaskLighterRadius = radius;
			if (context.Instance is Hero)
				(context.Instance as Hero).TaskLighterRadius = radius;
			yield break;
		}

		#endregion

		[SerializeField]
		float radius;
	}
}
