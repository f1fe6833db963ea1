/*
 * Holds an inventory as an indexed list of item instances. Equipment takes one slot per piece,
 * while other items pile into stacks capped by a stack size from game settings. Adding, taking,
 * returning and removing keep each instance's Index equal to its position in the list. Most of
 * these end with RefreshItemsPool, which, when a listener is subscribed, reads ReadableItems and
 * so merges partial stacks and re-sorts before passing the list on. Using a consumable starts a
 * task on a character, records it in ItemTasks and removes one unit. Non-equipment is locked and
 * unlocked through character actions rather than taken out of the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using System.Collections.ObjectModel;
using Balance;

public class ItemsPool
{
    /// <summary>
    /// Backing list. Positions must match each instance's Index, since RemoveAtIndex and Swap
    /// address entries by Index.
    /// </summary>
    [SerializeField]
    private List<ItemInstance> items;

    /// <summary>
    /// Maps each character running an item task to the instance it used. UseItems adds entries
    /// here, and a second task for the same character throws, as Dictionary.Add does on a duplicate
    /// key.
    /// </summary>
    public Dictionary<CharacterEntity, ItemInstance> ItemTasks { get; private set; }

    public event Action<CharacterEntity, float> OnItemTaskProgress;
    public event Action<ReadOnlyCollection<ItemInstance>> OnItemsPoolChanged;

    public ItemsPool(int capacity = int.MaxValue)
    {
        Capacity = capacity;
        items = new List<ItemInstance>();
        ItemTasks = new Dictionary<CharacterEntity, ItemInstance>();
    }

    /// <summary>
    /// Reading this property changes the list: partial stacks are merged, entries re-sorted and
    /// every Index rewritten, so stored indices can change on each read.
    /// </summary>
    public ReadOnlyCollection<ItemInstance> ReadableItems { get { MergeStacks(); return items.AsReadOnly(); } }

    public int ItemsCount { get { return items.Count; } }

    public int Capacity { get; private set; }

    private int FreeCapacity
    {
        // Each squad hero holding a current tool weapon uses up one slot. For example, capacity 20
        // with 15 entries and 2 such heroes leaves 3.
        get { return Capacity - items.Count - R.game.world.squad.Heroes.Count(hero => hero.Ammo.CurrentToolWeapon != null) ; }
    }

    private int StackCount
    {
        get { return B.gameSettings.Inventory.StackCount; }
    }

    public bool HasFreeSlots(ItemInstance item = null)
    {
        // A null item needs no slots, so calling this with no argument only asks whether capacity
        // is not already exceeded.
        return FreeCapacity - SlotsNeeded(item) >= 0;
    }

    public bool HasFreeSlots(IEnumerable<ItemInstance> items)
    {
        return FreeCapacity - SlotsNeeded(items) >= 0;
    }

    public int SlotsNeeded(IEnumerable<ItemInstance> items)
    {
        int result = 0;
        foreach (var i in items)
        {
            result += SlotsNeeded(i);
        }
        return result;
    }

    public int SlotsNeeded(ItemInstance item)
    {
        if (item == null) return 0;
        // each piece of equipment takes its own slot
        if (item.item is Equipment)
            return item.Amount;

        var amountLeft = item.Amount;
        // Only the first partial stack of the same item counts as room to top up. With stack size
        // 10, a stack of 7 and 15 incoming, 3 fill it and 12 remain, needing 2 slots. If that
        // stack absorbs everything, the remainder is zero or negative and the result is 0.
        var slotsFilled = items.Find(i => i.item == item.item && i.Amount < StackCount);
        if (slotsFilled != null)
        {
            var possibleIncrease = StackCount - slotsFilled.Amount;
            amountLeft -= possibleIncrease;
        }

        return amountLeft / StackCount + (amountLeft % StackCount > 0 ? 1 : 0);
    }

    public ItemInstance AddItems(ItemInstance itemInstance, bool newItem = false)
    {
        ItemInstance result = null;
        var addedAmount = itemInstance.Amount;
        // This is a separate record of the added kind and amount, used for logging and the
        // progress notification. For equipment it is also the entry stored.
        var resultItem = new ItemInstance(itemInstance.item,0);
        resultItem.Durability = itemInstance.Durability;
        if (newItem)
        {
            resultItem.isNew = true;
        }

        if (itemInstance.item is Equipment)
        {
            // Equipment is appended as a new entry with an amount of one. Its Index is set to the
            // position it is about to take.
            resultItem.Index = items.Count;

            items.Add(resultItem);
            resultItem.Amount++;

            LogModule<LogModuleConfigs.Global>.i("Inventory: item added : {1}x{0}", resultItem.item.name, resultItem.Amount);
            // add equipment to bestiary (knownequipment check)
            if (this == R.game.world.squad.Items)
            {
                R.game.world.squad.KnownEquipment.Add(itemInstance.item as Equipment);
            }

            result = resultItem;
        }
        else
        {
            result = AddStackableItems(itemInstance, newItem);
            // The amount is read before AddStackableItems takes it from itemInstance, so the
            // logged and reported amounts are the full amount added.
            resultItem.Amount += addedAmount;
            LogModule<LogModuleConfigs.Global>.i("Inventory: stackable item added : {1}x{0}", resultItem.item.name, resultItem.Amount);
        }

        R.game.progress.OnItemChanged(resultItem, addedAmount, ItemChangedType.Add);
        // The refresh comes last so listeners see the list after all new stacks exist.
        RefreshItemsPool();
        return result;
    }

    /// <summary>
    /// Takes from itemInstance.Amount. It first tops up one existing partial stack, then creates as
    /// many new stacks as the remainder needs. It returns the last stack touched, or null when
    /// nothing remains to add and no partial stack exists.
    /// </summary>
    private ItemInstance AddStackableItems(ItemInstance itemInstance, bool isNewItem = false)
    {
        ItemInstance resultItem = null;
        var existentStack = items.Find(i => i.item == itemInstance.item && i.Amount < StackCount);
        if (existentStack != null)
        {
            if (isNewItem)
            {
                existentStack.isNew = true;
            }

            var possibleIncrease = StackCount - existentStack.Amount;
            // With stack size 10, an existing stack of 6 and 9 incoming, there is room for 4. The
            // stack becomes 10 and 5 are left for a new stack.
            if (possibleIncrease >= itemInstance.Amount)
            {
                existentStack.Amount += itemInstance.Amount;
                itemInstance.Amount = 0;
            }
            else
            {
                existentStack.Amount += possibleIncrease;
                itemInstance.Amount -= possibleIncrease;
            }

            resultItem = existentStack;
        }

        var amountToAdd = itemInstance.Amount;
        var stacksNeeded = amountToAdd / StackCount +
                           (amountToAdd % StackCount > 0 ? 1 : 0);

        for (var i = 0; i < stacksNeeded; i++)
        {
            // Each stack is full while more than a stack's worth remains, and the last takes the
            // rest, so 23 with stack size 10 gives 10, 10 and 3. The modulo by StackCount + 1
            // leaves any value up to StackCount unchanged.
            var newStack = new ItemInstance(itemInstance.item, amountToAdd <= StackCount ? amountToAdd % (StackCount + 1) : StackCount);
            if (isNewItem)
            {
                newStack.isNew = true;
            }
            newStack.Index = items.Count;
            items.Add(newStack);
            LogModule<LogModuleConfigs.Global>.i("Inventory: item stack created : {1}x{0}", newStack.item.name, newStack.Amount);
            amountToAdd -= StackCount;
            resultItem = newStack;
        }
        return resultItem;
    }

    public ItemInstance this[ItemInstance item, bool available = false]
    {
        // Matches on the instance's item and uses its Amount as the required amount.
        get { return this[item.item, available, item.Amount]; }
    }

    public ItemInstance this[Item item, bool available = false, int amount = 1]
    {
        get 
        {
            if (item is ToolWeapon)
            {
                // Only for tool weapons: without the available flag, copies with durability 0 or
                // less are excluded. The amount is not checked, and the matches go to FindMin
                // keyed on durability.
                var sameItems = items.FindAll(instance => instance.item == item && (available || instance.Durability > 0.0));
                var result = sameItems.FindMin(instance => instance.Durability);
                return result;
            }
            // For other items, the amount must be at least the requested one only when available
            // is set. The matches go to FindMin keyed on Amount.
            return items
                .Where(i => i.item == item && (!available || i.Amount >= amount))
                .FindMin(i => i.Amount);
        }
    }

    public ItemInstance this[int index]
    {
        get { return items[index]; }
    }


    public ItemInstance this[IItemLock locker]
    {
        // Single throws unless exactly one entry is locked by this locker.
        get { return items.Single(item => item.IsLockedBy(locker)); }
    }

    public void UpdateItemTask(CharacterEntity entity, float value)
    {
        // Progress is forwarded only for characters with a recorded item task, and only when a
        // listener exists.
        if (ItemTasks.ContainsKey(entity) && OnItemTaskProgress != null)
        {
            OnItemTaskProgress(entity, value);
        }
    }

    public void RefreshItemsPool()
    {
        if (OnItemsPoolChanged != null)
        {
            OnItemsPoolChanged(ReadableItems);
        }
    }

    public bool UseItems(ItemInstance item, CharacterEntity character)
    {    //                     예를들어 abilityrestrictionbuff 를써서 캐릭터가 버섯 먹는것을 금지했으면 거기서걸림
		if (!character.CanUseItem(item.item))
        {
            GlobalTextTooltip.Show(character.RestrictedItems[item.item].Message);
            return false;
        }

        // Only consumables can be used, and they need one stack holding at least one unit plus a
        // configured use task.
        if (item.item is ConsumableItem)
        {
            if (!HasAvailableItems(item.item))
            {
                return false;
            }

            var entity = character;
            if (item.item.UseTask == null)
            {
                return false;
            }
            // The task is recorded and one unit removed only after the character accepts the
            // start. A refused start returns false and changes nothing.
            if (entity.StartItemTask(item))
            {
                this.ItemTasks.Add(entity, item);
                this.RemoveItem(item ,1);
                return true;
            }
        }
        return false;
    }

    public ItemInstance GetRandomItem(IEnumerable<Item> except = null)
    {
        // Candidates must have a positive amount, must not be tool weapons shown in the tools
        // window, and must not be among the excluded items. The draw uses the world's shared
        // random source.
        var pool = items.Where(i => i.Amount > 0 && !(i.item is ToolWeapon && (i.item as ToolWeapon).showInToolsWindow)
                                    && (except == null || except.All(e => e != i.item)));
        var result = pool.RandomChoice(R.game.world.Random);
        return result;
    }

    public bool TakeItem(ItemInstance item, CharacterEntity character)
    {
        // A single stack must hold the full requested amount; amounts split across stacks do not
        // count.
        if (!HasAvailableItems(item))
        {
            var localizedName = LC.T(item.item.name + "_caption");
			GamePanelLog.Print(LC.T("not_enough_items_in_inventory", localizedName, item.Amount), /* important */ true);
            return false;
        }

        if (item.item is Equipment) // equipment belongs to specific character, so we cannot just lock it
        {
            RemoveAtIndex(item.Index);
        }
        else
        {
            // Non-equipment stays in the list and is marked locked through the character rather
            // than being removed.
            character.HandleAction(new LockItemAction { items = new[] { item } });
        }
        RefreshItemsPool();
        return true;
    }

    public bool ReturnItems(ItemInstance item, CharacterEntity character)
    {
        if (item == null) 
        {
            return false;
        }

		// When the item is the character's current tool weapon, a free capacity of zero passes,
		// because FreeCapacity already counts that weapon as using a slot. Otherwise at least one
		// free slot is needed.
		var freeSlotsNeeded = (character.Ammo.CurrentToolWeapon == item.item) ? -1 : 0;

		if (FreeCapacity <= freeSlotsNeeded)
        {
			GamePanelLog.Print(LC.T("not_enough_space_in_inventory"), /* important */ true);
            return false;
        }
        if (item.item is Equipment)
        {
            item.Index = items.Count;
            items.Add(item);
            LogModule<LogModuleConfigs.Global>.i("Inventory: item returned : {1}x{0}", item.item.name, item.Amount);
        }
        else
        {
            // Non-equipment was only locked when taken, so returning it releases the first lock
            // context the character holds for it.
            var contexts = character.GetLockContexts(item);
            if (contexts.Any())
            {
                character.HandleAction(new UnlockLockerAction { locker = contexts.First() as ItemLock });
            }
        }
        RefreshItemsPool();
        return true;
    }

    public bool ReturnItems(Item item, CharacterEntity character, int amount = 1)
    {
        return ReturnItems(new ItemInstance(item, amount), character);
    }

    public void RemoveAll()
    {
        items.Clear();
        RefreshItemsPool();
    }

    public void RemoveItemAtAll(ItemInstance itemInstance)
    {
        // Locked entries are zeroed but stay in the list. Unlocked ones are removed, and later
        // entries shift down.
        if (itemInstance.IsLocked)
        {
            itemInstance.Amount = 0;
        }
        else
        {
            RemoveAtIndex(itemInstance.Index);
        }
        RefreshItemsPool();
    }

    public void RemoveItem(ItemInstance instance)
    {
        RemoveItems(Enumerable.Repeat(instance,1));
    }

    public void RemoveItems(IEnumerable<ItemInstance> instances)
    {
        foreach (var i in instances)
        {
            var itemInstance = i;
            int toRemove = itemInstance.Amount;    
            do
            {
                // When the instance has a negative Index, the first same-item entry with stock is
                // drained instead, repeating across entries. For example, removing 12 when stacks
                // hold 10 and 5 empties the first and takes 2 from the next.
                var remainingInstance = itemInstance.Index < 0 ? items.Find(it => it.item == itemInstance.item && it.Amount > 0) : itemInstance;
                if (remainingInstance == null) break;
                toRemove = RemoveItem(remainingInstance, toRemove);
            } while (toRemove > 0);
        }
    }

    /// <summary>
    /// Clamps at zero and returns the shortfall: removing 7 from 5 leaves 0 and returns 2. An
    /// emptied entry leaves the list unless it is locked.
    /// </summary>
    public int RemoveItem(ItemInstance item, int amount)
    {
        var newAmount = item.Amount - amount;
        item.Amount = newAmount >= 0 ? newAmount : 0;
        if (item.Amount == 0 && !item.IsLocked)
        {
            RemoveAtIndex(item.Index);
        }

		RefreshItemsPool();
        return (newAmount < 0) ? -newAmount : 0;
    }

    public bool HasAvailableItems(ItemInstance item)
    {
        return HasAvailableItems(item.item, item.Amount);
    }

    public bool HasAvailableItems(Item item, int amount = 1, bool considerBroken = true)
    {
        // With considerBroken false, entries at durability 0 or below are ignored.
        var sameItems = items.FindAll(i => i.item == item && (considerBroken || i.Durability > 0.0));
        return sameItems.Any(i => i.Amount >= amount);
    }

    public void Swap(ItemInstance lvalue, ItemInstance rvalue)
    {
        // Exchanges both the list positions and each instance's Index, so both instances must hold
        // their current positions. Unlike most changes here, it raises no change event.
        var lIndex = lvalue.Index;
        var rIndex = rvalue.Index;
        LogModule<LogModuleConfigs.Global>.i("Inventory: Swap {1}x{0} with {3}x{2}", items[rIndex].item.name,
            items[rIndex].Amount, items[lIndex].item.name, items[lIndex].Amount);
        var temp = items[rIndex];
        items[rIndex] = items[lIndex];
        items[lIndex] = temp;
        lvalue.Index = rIndex;
        rvalue.Index = lIndex;
    }

    private void RemoveAtIndex(int index)
    {
        // Later entries' Index values drop by one before the removal, so they match the positions
        // they are about to take. An out-of-range index changes nothing.
        for (var i = (index + 1); i < items.Count; i++)
        {
            items[i].Index -= 1;
        }
        
        if (index < items.Count)
        {
            LogModule<LogModuleConfigs.Global>.i("Inventory: item removed : {1}x{0}", items[index].item.name, items[index].Amount);
            items.RemoveAt(index);
        }
    }

    private void MergeStacks()
    {
        // Walks from the end so that removing an emptied entry does not shift entries still to be
        // visited. It relies on each Index matching its position. For example, with stack size 10,
        // a later 4 pours 3 into an earlier 7, making 10 and leaving 1.
        for (var i = items.Count - 1; i >= 0; i--)
        {
            var item = items[i];
            if (item.item is Equipment || item.IsLocked || item.Amount == StackCount) continue;
            var stack = items.Find(it => !it.IsLocked && it != item && it.item == item.item && it.Amount < StackCount);
            if (stack != null)
            {
                var toAdd = System.Math.Min(StackCount - stack.Amount, item.Amount);
                stack.Amount += toAdd;
                item.Amount -= toAdd;
                if (item.Amount == 0)
                {
                    RemoveAtIndex(item.Index);
                }
            }
        }

        // sort by kind, then name, amount and durability (to make inventory more tidy)
        var tags = B.gameSettings.tagSettings.GetTags(new ItemKindTag());
        // Kinds follow their order in the configured item-kind tag list.
        items = items.OrderBy(i => tags.FindIndex(t => t == i.item.kind.name)).ThenBy(i => i.item.name).ThenBy(i => i.Amount).ThenBy(i => i.Durability).ToList();
        // Indices are rewritten after sorting so each Index again equals its position.
        for (var i = 0; i < items.Count; i++)
        {
            items[i].Index = i;
        }
    }
}
