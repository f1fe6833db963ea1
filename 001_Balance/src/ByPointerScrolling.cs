/*
 * While an item is being dragged over this area, it scrolls the linked inventory one step left or
 * right every refreshPeriod seconds of unscaled time. OnPointerEnter arms scrolling only if the
 * dragged object holds an ItemImage. Update then checks each frame that the drag is still going
 * on, and OnPointerExit disarms scrolling.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary> Calls scroll action when mouse over (for inventory). </summary>
public class ByPointerScrolling : MonoBehaviour, 
    IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private CommonInventory inventory;
    [SerializeField] private bool isOnLeft;
    [SerializeField] private float refreshPeriod = 1;
    
    private bool isMouseOver;
    private float timer;
    /// <summary>
    /// The enter event is kept so Update can tell when the drag ends while the pointer is still
    /// inside.
    /// </summary>
    private PointerEventData dragEventData;

    private void Update()
    {
        if (!isMouseOver)
        {
            return;
        }

        if (dragEventData == null || dragEventData.pointerDrag == null)
        {
            // If the drag is released inside the area, scrolling stops until the pointer enters
            // again with a new drag.
            isMouseOver = false;
            return;
        }

        // Unscaled time lets this keep scrolling while the game is paused. The timer starts at 0,
        // so the first scroll happens on the first frame after entering. With refreshPeriod 1 it
        // then repeats every second, and a leftover timer value carries over to the next entry.
        if ((timer -= Time.unscaledDeltaTime) <= 0)
        {
            timer = refreshPeriod;

            if (isOnLeft)
            {
                inventory.ScrollLeftClick();
            }
            else
            {
                inventory.ScrollRightClick();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (eventData == null || eventData.pointerDrag == null)
        {
            return;
        }

        var itemImage = eventData.pointerDrag.GetComponentInChildren<ItemImage>();
        if (itemImage != null)
        {
            dragEventData = eventData;
            isMouseOver = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
    }
}
