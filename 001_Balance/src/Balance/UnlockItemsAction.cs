/*
 * Unlocks or uses locked items. For each requested item, every lock context on the matching
 * inventory item is released, consuming the item when UseItems is set, and the item's use or
 * unlock action is yielded once if any release succeeded. UseRandomItem instead uses one random
 * inventory item that has a UseTask.
 */
using System.Collections.Generic;
using FullInspector;
using UniLinq;

namespace Balance
{
    [InspectorDropdownName("Unlock\\Use Item")]
    public class UnlockItemsAction : ICharacterModifyAction
    {
        IEnumerable<ICharacterModifyAction> ICharacterModifyAction.Handle(CharacterEntity context)
        {
            foreach (ItemInstance i in items)
            {
                ItemInstance item = i.Index == -1 ? context.Items[i, false] : context.Items[i.Index];
                bool unlocked = false;
                // All lock contexts are tried, not just the first; a single success is enough to
                // yield the follow-up action.
                foreach (ItemLock l in context.GetLockContexts(item))
                {
                    if (item.Unlock(l, UseItems))
                    {
                        unlocked = true;
                    }
                }
                if (unlocked)
                {
                    yield return UseItems ? i.item.useAction : i.item.unlockAction;
                }
            }
            // The pool is refreshed once, after all items.
            context.Items.RefreshItemsPool();
        }

        public bool UseItems { get; set; }

        public ItemInstance[] items { get; set; }
    }

    [InspectorDropdownName("UseRandomItem")]
    public class UseRandomItem : ICharacterModifyAction
    {
        System.Collections.Generic.IEnumerable<ICharacterModifyAction> ICharacterModifyAction.Handle(CharacterEntity context)
        {
            IEnumerable<ItemInstance> suitableItems = context.Items.ReadableItems.Where(i => i.item.UseTask != null);
            // When no item has a UseTask, nothing is chosen and nothing happens.
            ItemInstance choosenItem = suitableItems.ToList().RandomChoice(context.random);
            if (choosenItem == null)
            {
                yield break;
            }
            context.Items.UseItems(choosenItem, context);
            yield break;
        }
    }
}
