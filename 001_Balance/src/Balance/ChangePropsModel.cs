/*
 * Filters all world props through the configured selector, keeps those that are StatePropEntity,
 * and passes each one to the table's CreatePair along with the leftToRight flag.
 */
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("ChangePropsModel")]
    public class ChangePropsModel : ICharacterModifyAction
    {
        [SerializeField]
        private ITaskHolderSelector selector;
        [SerializeField]
        private PropsAndStatesTable table;
        [SerializeField]
        private bool leftToRight;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            // ToList fixes the selection before the loop, so CreatePair iterates a stable list
            // even if it changes the props.
            var pairs = selector.GetTaskHolders(R.game.world.AllPropsAsHolders).OfType<StatePropEntity>().ToList();
            foreach (var pair in pairs)
            {
                table.CreatePair(pair, leftToRight);
            }
            yield break;
        }
    }
}
