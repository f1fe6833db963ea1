/*
 * Releases a single lock on the inventory item it belongs to, consuming the item when UseItems is
 * set and yielding its use or unlock action on success; the item pool is refreshed either way.
 */
using System.Collections.Generic;
using FullInspector;

namespace Balance
{
    [InspectorDropdownName(null)]
    public class UnlockLockerAction : ICharacterModifyAction
    {
        public bool UseItems { get; set; }

        public ItemLock locker { get; set; }

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            ItemInstance item = context.Items[(IItemLock)locker];
            if (item.Unlock(locker, UseItems))
            {
                yield return UseItems ? locker.item.useAction : locker.item.unlockAction;
            }
            context.Items.RefreshItemsPool();
        }
    }
}
