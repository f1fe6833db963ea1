/*
 * Adds time to the remaining lifetime of matching active effects. An effect matches either by
 * being a given effect or by carrying every listed tag.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using UniLinq;

namespace Balance
{

	[InspectorDropdownName("Add Effect Life Time")]
	public class SetEffectLifeTimeAction : ICharacterModifyAction
	{
		#region ICharacterModifyAction implementation

		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{

			// In tag mode an effect needs all listed tags. With tags A and B, an effect tagged
			// only A does not match.
			var effects = context.Effects.FindAll(x => byTag ? tags.Intersect(x.effect.tags).Count() == tags.Length : x.effect == forEffect);
			foreach (var effect in effects)
			{
				// Infinite lifetimes are skipped with an error log. A negative time shortens the
				// lifetimes of the other matches.
				if (effect.lifeTime.Infinite)
				{
					LogModule<LogModuleConfigs.Global>.e("Can't reduce ininite life time");
					continue;
				}
				effect.lifeTime.remainTime += time;
			}
			yield break;
		}
		#endregion

		[SerializeField]
		bool byTag;
		[InspectorShowIf("byTag")]
		[SerializeField]
		EffectTag[] tags;
		[InspectorHideIf("byTag")]
		[SerializeField]
		Effect forEffect;
		[SerializeField]
		double time;
	}
}
