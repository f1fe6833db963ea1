/*
 * Binds an items pool to a prop in the world and treats such props as pouches for dropped items.
 * Components bound to a PropsEntity join a static pouch list. PutInPouch moves an item from a
 * source pool into a nearby pouch in the same room that has room for it, or into a new pouch prop.
 * After a pool change, a coroutine waits for the game panel's window to close and destroys the
 * pouch prop if the pool is empty by then.
 */
using System.Collections;
using System.Collections.Generic;
using Balance;
using UnityEngine;

public class ItemsPoolComponent : MonoBehaviour
{
    private ITaskHolder holder;
    private PropsEntity entity;
    private int itemsCount;
    private Coroutine coroutine;

    [SerializeField]
    private int capacity;
    public int Capacity
    {
        get
        {
            return this.capacity;
        }
    }
    [SerializeField]
    private Sprite icon;
    public Sprite Icon
    {
        get
        {
            return this.icon;
        }
    }

    public ItemsPool Pool { get; private set; }
    public string Caption { get; private set; }

    /// <summary>
    /// Pool, Caption and holder stay unset until this runs; only a PropsEntity holder subscribes to
    /// pool changes and is registered as a pouch, and a null icon keeps the serialized one.
    /// </summary>
    public void Ctor(ItemsPool pool, string caption, ITaskHolder holder, Sprite icon = null)
    {
        this.Pool = pool;
        this.Caption = caption;
        this.holder = holder;
        this.icon = icon ?? this.icon;
        var entity = holder as PropsEntity;
        if (entity != null)
        {
            this.entity = entity;
            this.Pool.OnItemsPoolChanged += this.ItemsPoolChanged;
            pouches.Add(this);
        }
    }

    private static List<ItemsPoolComponent> pouches = new List<ItemsPoolComponent>();

    [SerializeField]
    private float distanceAsSamePouch;

    public static void PutInPouch(ItemsPoolComponent source, ItemInstance item)
    {
        var holder = source.holder;
        // Items with their own model always get a fresh pouch built from it; other items try a
        // nearby pouch first. The item leaves the source pool only after it has been placed.
        if (item.item.ModelPrefab != null)
        {
            CreateNewPouch(holder, item, item.item.ModelPrefab);
        }
        else
        {
            var pouch = SearchForSuitablePool(holder, item);
            if (pouch == null)
            {
                CreateNewPouch(holder, item, B.gameSettings.Inventory.Pouch);
            }
            else
            {
                pouch.Pool.AddItems(item, true);
            }
        }
        source.Pool.RemoveItemAtAll(item);
    }

    private static ItemsPoolComponent SearchForSuitablePool(ITaskHolder holder, ItemInstance item)
    {
        // Distances are compared squared: with distanceAsSamePouch 1.5 the limit is 2.25, so a
        // pouch 1.2 away (1.44) qualifies; the first candidate with a free slot for the item wins.
        var pesentPouches = pouches.FindAll(
            pouch => pouch.holder != holder &&
            (pouch.transform.position - holder.InstancePos).sqrMagnitude <= pouch.distanceAsSamePouch * pouch.distanceAsSamePouch &&
            pouch.entity.room == holder.room);

        return pesentPouches.Find(pouch => pouch.Pool.HasFreeSlots(item));
    }

    private static void CreateNewPouch(ITaskHolder holder, ItemInstance item, CommonProps props)
    {
        var pouch = PropsEntity.CreateAndAttach(props, holder);
        var interactive = pouch.Instance;
        var pouchComp = interactive.GetComponent<ItemsPoolComponent>();
        // A prop without its own pool carries the item in its tasks instead: each task keeps any
        // existing post action, has the item-adding action appended, and gets
        // IsAvailablePlaceInInventory as its start trigger condition, which replaces any earlier
        // one.
        if (pouchComp != null)
            pouchComp.Pool.AddItems(item, false);
        else
            foreach (var task in pouch.Tasks)
            {
                var items = new ItemInstance[] { item };
                task.CustomPostAction = task.CustomPostAction ?? new ComplexAction();
                task.CustomPostAction.AddAction(new AddSpecificItemsAction(items));
                task.CustomStartTriggerCondition = new IsAvailablePlaceInInventory(items);
            }
    }

    private void ItemsPoolChanged(System.Collections.ObjectModel.ReadOnlyCollection<ItemInstance> items)
    {
        this.itemsCount = items.Count;
        // Only one wait runs at a time: further changes just update the count, and the count seen
        // after the window closes decides whether the pouch is removed.
        this.coroutine = this.coroutine ?? this.StartCoroutine(this.WaitForExchangeClose());
    }

    void OnDestroy()
    {
        this.Pool.OnItemsPoolChanged -= this.ItemsPoolChanged;
        pouches.Remove(this);
    }

    private IEnumerator WaitForExchangeClose()
    {
        yield return new WaitUntil(() => SceneObj<GamePanel>.SceneInstance.CurrentWindow == null);
        this.coroutine = null;
        if (this.itemsCount > 0)
        {
            yield break;
        }
        RemoveExchangePool();
    }

    public void RemoveExchangePool()
    {
        this.entity.DestroyProps();
    }

    public ItemsPool GetItemsPool()
    {
        return this.Pool;
    }
}
