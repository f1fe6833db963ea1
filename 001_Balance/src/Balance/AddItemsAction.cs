/*
 * Action types that give items to a character. The AddItemsAction base copies whatever its
 * subclass's GetItems returns into new ItemInstance objects, shows them in a loot tooltip unless
 * that is turned off, then adds each copy to the character's inventory. Subclasses only decide
 * which items are given: AddRandomItemsAction draws them from a probability table, and
 * AddSpecificItemsAction returns a fixed serialized array.
 */
using System.Collections.Generic;

namespace Balance
{
    /// <summary>
    /// Base for actions that hand out items: Handle gives copies of the items GetItems reads to the
    /// character's inventory, shown in a loot tooltip unless dontShowCharacterTooltip is set.
    /// </summary>
    public abstract class AddItemsAction : ICharacterModifyAction
    {
        public abstract IEnumerable<ItemInstance> GetItems();

        [UnityEngine.SerializeField] private bool dontShowCharacterTooltip;

        IEnumerable<ICharacterModifyAction> ICharacterModifyAction.Handle(CharacterEntity context)
        {
            var items = new List<ItemInstance>();
            // Only the copies reach the inventory, not the configured or generated instances
            // themselves. If GetItems returns null, the still-empty list is iterated instead, so
            // nothing is given.
            foreach (var item in GetItems() ?? items)
                items.Add(new ItemInstance(item));
            // The tooltip gets the same copies that are added below, so it shows exactly what the
            // character receives.
            if (!dontShowCharacterTooltip)
                FindLootTooltip.ShowTooltip(context, items);
            foreach (var item in items)
                context.Items.AddItems(item, true);
            yield break;
        }
    }

    public class AddRandomItemsAction : AddItemsAction
    {
        [UnityEngine.SerializeField] private ItemProbabilityTable table;
        [UnityEngine.SerializeField, FullInspector.InspectorHideIf("fromRandomBudget")] private int maxCount;
        [UnityEngine.SerializeField] private bool fromRandomBudget;

        [System.Obsolete("Don't use this for AddRandomItemsAction!!!")]
        public override IEnumerable<ItemInstance> GetItems()
        {
            // With fromRandomBudget, the table's budget produces at most one item and maxCount is
            // not used, which is why the inspector hides it.
            if (fromRandomBudget)
            {
                ItemInstance item = table.GetBudget(null).GenerateItem();
                if (item != null)
                {
                    var result = new List<ItemInstance>();
                    result.Add(item);
                    return result;
                }
                return new List<ItemInstance>();
            }

            // Otherwise generation is handed to ObjectGenerator over the same table, with maxCount
            // passed as its count argument.
            ObjectGenerator<ItemInstance> generator = new ObjectGenerator<ItemInstance>(table, maxCount, false, null);
            return generator.GenerateItems();
        }
    }

    public class AddSpecificItemsAction : AddItemsAction
    {
        [UnityEngine.SerializeField] private ItemInstance[] items;

        public AddSpecificItemsAction()
        {
        }

        public AddSpecificItemsAction(ItemInstance[] items)
        {
            this.items = items;
        }

        public override IEnumerable<ItemInstance> GetItems()
        {
            return items;
        }
    }
}
