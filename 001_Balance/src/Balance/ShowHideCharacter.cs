/*
 * Fades the character in or out, depending on show, over the given time.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{

	public class ShowHideCharacter : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			context.Instance.SetVisibleByFade(show, time);
			yield break;
		}
		#endregion
		public bool show;
		public float time;
	}
}
