/*
 * Two character actions move equipment between a character's item pool and its equipped slots.
 * AttachEquipmentAction either appends a fresh one-unit instance to the pool or looks up an
 * existing one, then routes it by item type to the matching attach call. DetachEquipmentAction
 * clears the slot that matches its configured equipment's type, then may remove the pool's last
 * item. Both Handle methods are iterators, so nothing runs until the caller enumerates them, and
 * neither yields a follow-up action.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttachEquipmentAction : Balance.ICharacterModifyAction
{
    [SerializeField]
    private Balance.Equipment equipment;
    [SerializeField]
    private bool addToInventory;
    [SerializeField]
    private bool anyDurability;

    public AttachEquipmentAction()
    {
    }

    public AttachEquipmentAction(Balance.Equipment equipment, bool anyDurability)
    {
        this.equipment = equipment;
        this.anyDurability = anyDurability;
    }

    public IEnumerable<Balance.ICharacterModifyAction> Handle(CharacterEntity context)
    {
        var pool = context.Items;
        ItemInstance newItem;
        if (addToInventory)
        {
            newItem = new ItemInstance(equipment, 1);
            pool.AddItems(newItem, false);
            // This attaches the pool's last entry, which is the new item only while AddItems
            // places it at the end.
            AttachEquipment(pool[pool.ItemsCount-1], context);
            yield break;
        }
        // Looks up an existing pool item by equipment, the anyDurability flag and a count of 1. A
        // null result is only logged, and the action then changes nothing.
        newItem = pool[equipment, anyDurability, 1];
        if (newItem == null)
            LogModule<LogModuleConfigs.Global>.e("There is no {0} in inventory!", equipment.name);
        else
            AttachEquipment(newItem, context);
        yield break;
    }

    private void AttachEquipment(ItemInstance item, CharacterEntity context)
    {
        // Only the first matching type branch runs. Each branch is skipped when the same item
        // asset is already in that slot, so running the action twice does not attach again.
        if (item.item is Outerwear && context.Ammo.CurrentOuterwear != item.item)
            context.Ammo.AttachOuterwear(item, context.Items, false);
        else if (item.item is Accessory && context.Ammo.CurrentAccessory != item.item)
            context.Ammo.AttachAccessory(item);
        else if (item.item is ToolWeapon && context.Ammo.CurrentToolWeapon != item.item)
            context.Ammo.AttachToolWeapon(item);
    }
}

public class DetachEquipmentAction : Balance.ICharacterModifyAction
{
    [SerializeField]
    private Balance.Equipment equipment;
    [SerializeField]
    private bool removeItem;

    public Balance.Equipment Equipment
    {
        get { return equipment; }
        set { equipment = value; }
    }

    public bool RemoveItem
    {
        get { return removeItem; }
        set { removeItem = value; }
    }

    public IEnumerable<Balance.ICharacterModifyAction> Handle(CharacterEntity context)
    {
        // At most one slot is cleared, chosen by the configured equipment's type. When none of the
        // three types match, nothing is detached, but the last-item removal below still runs.
        if (equipment is Outerwear)
            context.Ammo.DetachOuterwear(null);
        else if (equipment is Accessory)
            context.Ammo.DetachAccessory();
        else if (equipment is ToolWeapon)
            context.Ammo.DetachToolWeapon();

        var pool = context.Items;
        // The removal candidate is the pool's last entry whichever slot was cleared. It is removed
        // when flagged ShouldRemove or when removeItem is set.
        var tool = pool[pool.ItemsCount - 1];
        if (tool.ShouldRemove || removeItem)
            pool.RemoveItemAtAll(tool);
        yield break;
    }
}
