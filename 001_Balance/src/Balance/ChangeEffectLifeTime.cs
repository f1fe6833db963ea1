/*
 * Replaces the lifetime of every active instance of one effect with a new SimpleLifeTime, either
 * infinite or set to the configured time.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using UniLinq;

namespace Balance
{
	public class ChangeEffectLifeTime : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			var effects = context.Effects.FindAll(x => x.effect == forEffect);
			foreach (var effect in effects)
			{
				// Each instance gets its own new lifetime object, and its previous remaining time
				// is discarded.
				effect.lifeTime = new SimpleLifeTime()
				{
					Infinite = infinite,
					time = time
				};
			}
			yield break;
		}
		#endregion

		[SerializeField]
		Effect forEffect;
		[SerializeField]
		bool infinite;
		[InspectorHideIf("infinite")]
		[SerializeField]
		double time;
	}
}
