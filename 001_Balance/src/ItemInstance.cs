/*
 * One stack of an item: amount, current durability, position index and the locks that reserve part
 * of it. Locking moves the lock's amount out of Amount and records the lock; unlocking either
 * gives the amount back or counts it as used, which removes an emptied stack from the current
 * character's pool. Each lock and unlock is reported to game progress.
 */
using Balance;
using FullInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemInstance
{
    [InspectorOrder(0)]
    public Item item;

    [NonSerialized]
    public bool isNew;

    [SerializeField]
    private int amount;

    [SerializeField, HideInInspector]
    private double durability;

    [SerializeField]
    private List<IItemLock> lockers = new List<IItemLock>();

    /// <summary>
    /// -1 until an index is assigned.
    /// </summary>
    [SerializeField, HideInInspector]
    private int index = -1;

	public ItemInstance()
	{
	}

	/// <summary>
	/// A single item.
	/// </summary>
	public ItemInstance(Item item) : this(item, 1)
	{
	}

	/// <summary>
	/// Durability starts at the item's configured value; with a null item it stays 0.
	/// </summary>
	public ItemInstance(Item item, int amount)
	{
		this.item = item;
		this.amount = amount;
		if (item != null)
		{
			durability = item.durability;
		}
	}

	/// <summary>
	/// Copies item, amount and durability only, so the copy has no locks and an index of -1.
	/// </summary>
	public ItemInstance(ItemInstance o)
    {
        item = o.item;
        amount = o.amount;
        durability = o.durability;
    }

    public double Durability
    {
        get { return durability; }
        // Clamps to between 0 and maxDurability; setting 130 with a maximum of 100 stores 100.
        set { durability = MathfExt.Clamp(value, 0, item.maxDurability); }
    }

    public bool NeedRepair
    {
        get { return durability < item.maxDurability; }
    }

    [HideInInspector]
    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    public int Amount
    {
        get { return amount; }
        set { amount = value; }
    }

    public bool ShouldRemove
    {
        get
        {
            // Only tool weapons that are not chargeable can qualify, and they qualify when the
            // tool weapon's durability is at or below zero and it has no repair task.
            var w = item as ToolWeapon;
            if (w == null || w.isChargeable) return false;
            return (w.durability <= 0 && w.RepairTask == null);
        }
    }

    public bool ShowInToolsWin { get { return item is ToolWeapon && (item as ToolWeapon).showInToolsWindow; } }

    public bool IsChargeable
    {
        get { return item is ToolWeapon && (item as ToolWeapon).isChargeable; }
    }

    public bool IsLocked
    {
        get { return lockers.Count > 0; }
    }

    public bool IsLockedBy(IItemLock locker)
    {
        return lockers.Contains(locker);
    }

    public bool Lock(IItemLock locker)
    {
        // With amount 5, a lock of 3 leaves 2; a lock larger than the amount fails and changes
        // nothing.
        if (amount >= locker.amount)
        {
            amount -= locker.amount;
            lockers.Add(locker);
            R.game.progress.OnItemChanged(this, locker.amount, ItemChangedType.Lock);
            return true;
        }
        return false;
    }

    public bool Unlock(IItemLock locker, bool useLockItems)
    {
        // Nothing happens unless this lock was registered on the stack.
        var success = lockers.Remove(locker);
        if (success)
        {
            // Without useLockItems the reserved amount returns to the stack; with it the amount
            // stays gone and counts as used.
            if (!useLockItems)
            {
                amount += locker.amount;
                R.game.progress.OnItemChanged(this, locker.amount, ItemChangedType.Unlock);
            }
            else
            {
                // An emptied stack is removed from the pool of InputController's current
                // character.
                if (Amount == 0)
                    InputController.CurrentCharacter.ItemsPool.Pool.RemoveItemAtAll(this);
                R.game.progress.OnItemChanged(this, locker.amount, ItemChangedType.Use);
            }

            // Marks the lock as released once it has been removed.
            locker.Release();
        }
        return success;
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}", item.name, amount);
    }
}
