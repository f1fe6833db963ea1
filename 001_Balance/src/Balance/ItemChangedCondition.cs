/*
 * Builds a counting condition over changes to one item, which ProgressActions feeds through
 * OnItemChanged. The instance passes a null comparator to its numeric base and uses the configured
 * count as the required amount. Its running currentAmount either tracks the current inventory
 * total or adds up the amounts of matching events.
 */
using FullInspector;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class ItemChangedCondition : IConditionGetter
    {
        [SerializeField]
        Item item;
        [SerializeField]
        ItemChangedType type;
        [SerializeField]
        int count;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new ItemChangedInternalConditionInstance(env, item, type, count);
        }

        private class ItemChangedInternalConditionInstance : NumericalConditionInstance, IProgressAction, IItemChangedAction
        {
            [SerializeField]
            Item item;
            [SerializeField]
            ItemChangedType type;
            [SerializeField]
            int count;

            public ItemChangedInternalConditionInstance(IGameSessionEnvironment env, Item item, ItemChangedType type, int count)
                : base(env, null)
            {
                this.item = item;
                this.type = type;
                this.count = count;
            }

            public void OnItemChanged(ItemInstance item, int amount, ItemChangedType type)
            {
                if (item.item != this.item)
                    return;

                // InInventory mode ignores the event's kind and amount and re-reads the squad's
                // full total of this item, so currentAmount mirrors the inventory.
                if (this.type == ItemChangedType.InInventory)
                {
                    currentAmount = R.game.world.squad.Items.ReadableItems.Where(i => i.item == this.item).Sum(i => i.Amount);
                }
                else if (this.type == type)
                {
                    // Other modes add up only events of the matching kind: with count 5, amounts 2
                    // then 3 bring currentAmount to 5.
                    currentAmount += amount;
                }
            }

            protected override int requiredAmount { get { return count; } }
        }
    }
}
