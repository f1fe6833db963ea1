/*
 * Draws an ItemsPool as a wedge grid of slots, with one ItemImage per entry whose amount is above
 * zero. Show builds capacity slots and subscribes to the pool's change event. Every change then
 * clears and redraws all icons. Hide destroys slots and unsubscribes, so it must run before Show
 * on another pool.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemsPoolUI : MonoBehaviour, IDropHandler
{
    [SerializeField] private WedgeLayoutGroup content;
    [SerializeField][Tooltip("Смещение в сетке слотов инвентаря. Чем больше значение тем более клиновидную форму образуют слоты. Измеряется относительно размера слота.")]
    private float cellsStartOffset;

    private ItemsPoolComponent pool;
    private List<ItemImage> itemsPresent = new List<ItemImage>();

    private GameObject ImagePlaceInInventory { get { return B.res.prefabs.ImagePlaceInInventoryPrefab; } }
    private ItemImage ItemImagePrefab { get { return B.res.prefabs.ItemImagePrefab; } }
    public ItemsPoolComponent Pool { get { return pool; } }

    private void DrawItemsPoolPresent(ReadOnlyCollection<ItemInstance> items)
    {
        Clear();

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].Amount > 0)
            {
                AddImage(items[i]);
            }
        }
    }

    /// <summary>
    /// Dropping on the panel itself returns the dragged icon into this pool; right-button drops are
    /// ignored.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        var itemImage = eventData.pointerDrag.GetComponent<ItemImage>();

        if (itemImage == null)
        {
            return;
        }

        itemImage.PutInInventory(pool.Pool);
    }

    /// <summary>
    /// Equipment goes before the first non-equipment icon, and every icon from there moves down one
    /// slot; other items are appended. With equipment Sword, then Apple and Bread, a new Axe gets
    /// target 1. Apple moves to slot 2 and Bread to slot 3, giving Sword, Axe, Apple, Bread. A slot
    /// is added first when all slots are already filled.
    /// </summary>
    private void AddImage(ItemInstance instance)
    {
        var item = Instantiate(ItemImagePrefab);

        int lastPlace = itemsPresent.Count;
        int targetPlace = lastPlace;

        if (targetPlace >= content.transform.childCount)
        {
            Instantiate(ImagePlaceInInventory).SetParent(content);
        }

        if (instance.item is Balance.Equipment)
        {
            for (int i = 0; i < lastPlace; i++)
            {
                if (targetPlace == lastPlace && !(itemsPresent[i].Item.item is Balance.Equipment))
                {
                    targetPlace = i;
                }

                if (targetPlace != lastPlace)
                {
                    itemsPresent[i].SetParent(content.transform.GetChild(i + 1));
                }
            }
        }

        var parent = content.transform.GetChild(targetPlace);
        item.SetParent(parent);

        item.Init(instance, pool);
        itemsPresent.Insert(targetPlace, item);
    }

    private void Clear()
    {
        itemsPresent.ForEach(item =>
            {
                item.DestroySelf();
            });

        itemsPresent.Clear();
    }

    public void Hide()
    {
        Clear();
        content.transform.DestroyAllChildren();

        pool.Pool.OnItemsPoolChanged -= DrawItemsPoolPresent;
    }

    public void Show(ItemsPoolComponent pool, int capacity)
    {
        this.pool = pool;

        for (int i = 0; i < capacity; i++)
        {
            Instantiate(ImagePlaceInInventory).SetParent(content);
        }

        content.CellsStartOffset = cellsStartOffset;

        DrawItemsPoolPresent(pool.Pool.ReadableItems);
        pool.Pool.OnItemsPoolChanged += DrawItemsPoolPresent;
    }
}
