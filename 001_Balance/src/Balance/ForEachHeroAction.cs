/*
 * Runs one configured action on each squad hero picked by the selector, skipping the triggering
 * character by default.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("ForEachHeroAction")]
    public class ForEachHeroAction : ICharacterModifyAction
    {
        [SerializeField]
        private ICharacterModifyAction action;
        [SerializeField]
        private ICharacterSelector selector;
        [SerializeField]
        private bool exceptSelf = true;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            var heroes = selector.GetCharacters(R.game.world.squad.Heroes);
            foreach (var hero in heroes)
            {
                if(exceptSelf && hero == context)
                    continue;

                // Each hero handles the action itself, so the action's context is that hero rather
                // than the triggering character.
                hero.HandleAction(action);
            }
            yield break;
        }
    }
}
