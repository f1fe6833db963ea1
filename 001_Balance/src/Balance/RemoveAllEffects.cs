/*
 * Yields one RemoveEffectInstance for each effect the character currently has.
 */
using System.Collections.Generic;

namespace Balance
{
	public class RemoveAllEffects : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			// The snapshot keeps the loop valid when the caller removes effects between yields.
			var effects = new List<EffectInstance>(context.Effects);
			foreach (var effect in effects)
			{
				yield return new RemoveEffectInstance(effect);
			}
		}

		#endregion
	}
}
