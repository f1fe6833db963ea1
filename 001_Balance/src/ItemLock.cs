using Balance;

/// <summary>
/// Lock holding part of an instance; the instance given is the request (LockItemAction's item
/// and amount), so amount is the locked amount.
/// </summary>
public class ItemLock : IItemLock
{
    public ItemLock(ItemInstance item)
    {
        Instance = item;
    }

    public ItemInstance Instance { get; private set; }

    public Item item { get { return Instance.item; } }

    public int amount { get { return Instance.Amount; } }

    public bool Released { get; private set; }

    public void Release()
    {
        Released = true;
    }
}
