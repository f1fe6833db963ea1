/*
 * Removes one specific effect instance from the character and logs the removal. It then yields the
 * effect's postAction, plus its HeroDeselectedAction when the character is selected.
 */
using System.Collections.Generic;
using FullInspector;
using UniLinq;

namespace Balance
{
	[InspectorDropdownName(null)]
	public class RemoveEffectInstance : ICharacterModifyAction
	{
		EffectInstance effectInstance;

		public RemoveEffectInstance(EffectInstance eI)
		{
			effectInstance = eI;
		}

		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			int wasEffects = 0;
			if (effectInstance.effect.canStack)
			{
				// Only stacking effects are counted, and only for the log. For example, 3 stacks
				// log "(Can stack: 3-1)".
				wasEffects = context.Effects.Count(e => e.effect == effectInstance.effect);
			}
			// If the instance is no longer in the list, nothing is logged or yielded.
			if (context.Effects.Remove(effectInstance))
			{
				LogModule<LogModuleConfigs.Global>.i("{0}: {1} {2}{3} removed{4}.", context.Description.name,
					effectInstance.effect is Madness ? "madness" : "effect", effectInstance.effect.name, 
					effectInstance.effect.hidden ? "(Hidden)" : string.Empty,
					effectInstance.effect.canStack ? "(Can stack: " + wasEffects + "-1)" : string.Empty);
				yield return (ICharacterModifyAction)effectInstance.effect.postAction;
				if (context.Instance.IsThisSelected)
					yield return effectInstance.effect.HeroDeselectedAction;
			}
		}

		#endregion
	}
}
