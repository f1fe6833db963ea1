/*
 * Builds a condition that compares how many of one item the squad holds against a configured
 * comparator. The instance recounts on every IsMet read, using the global R.game squad inventory
 * rather than env.
 */
using FullInspector;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class HasItemCondition : IConditionGetter
    {
        [SerializeField]
        Item item;
        [SerializeField]
        Comparator<int> comparator;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new HasItemInternalConditionInstance(env, item, comparator);
        }

        private class HasItemInternalConditionInstance : ConditionInstance
        {
            [SerializeField]
            Item item;
            [SerializeField]
            Comparator<int> comparator;

            public HasItemInternalConditionInstance(IGameSessionEnvironment env, Item item, Comparator<int> comparator) : base(env)
            {
                this.item = item;
                this.comparator = comparator;
            }

            public override bool IsMet
            {
                get
                {
                    // Amounts from several stacks of the same item are summed; with no stacks the
                    // count is 0, and the comparator is tested against 0.
                    var count = R.game.world.squad.Items.ReadableItems.Where(i => i.item == item).Sum(i => i.Amount);

                    return comparator.IsMet(count);
                }
            }
        }
    }
}
