/*
 * Removes the first instance of a given effect, or every instance when allStacks is set, from the
 * character or its active task's holder. Each removal goes immediately through HandleAction.
 */
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

namespace Balance
{
	public class RemoveEffect : ICharacterModifyAction
	{
		public RemoveEffect(Effect effect)
		{
			toRemove = effect;
		}

		#region ICharacterModifyAction implementation
		public IEnumerable<ICharacterModifyAction> Handle (CharacterEntity context)
		{
			if (applyOnHodler) 
				context = (CharacterEntity)context.ActiveTask.TaskHolder;
			// ToList gathers the matches first, so removing them does not change the list while it
			// is being queried.
			context.Effects.Where(e => e.effect == toRemove).Take(allStacks ? context.Effects.Count : 1).ToList().ForEach(e => context.HandleAction(new RemoveEffectInstance(e)));
			yield break;
		}
		#endregion

		[SerializeField]
		bool applyOnHodler;
		[SerializeField]
		Effect toRemove;
		[SerializeField]
		bool allStacks;
	}
}
