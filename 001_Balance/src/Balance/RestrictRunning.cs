/*
 * Sets the character's CanRun flag to the configured value once the returned sequence is
 * enumerated.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	[InspectorDropdownName("Restrict Running")]
	public class RestrictRunning : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			context.CanRun = canRun;
			yield break;
		}

		#endregion
		[SerializeField]
		bool canRun;
	}
}
