/*
 * Lets a UI element be dragged with any button except the right one, then puts it back where it
 * started. When a drag begins, a copy of DragObject is left in its place as a placeholder, the
 * original stops blocking raycasts so elements under it still get pointer events, and it follows
 * the pointer until the drag ends. At the end it is restored and the copy is destroyed. Losing
 * application focus mid-drag ends the drag the same way.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragableObject : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
    public bool isDraggable = true;
    public GameObject DragObject;
    public Action beginDragAction;

    private Transform dragStartParent;
    private GameObject fakeObj;
    private Vector3 dragStartPosition;
    private bool isDragging;

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A non-null fakeObj means a drag is already under way, so a second begin is ignored until
        // OnEndDrag destroys the copy.
        if (!isDraggable || fakeObj != null || eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        fakeObj = Instantiate(DragObject);
        fakeObj.SetParent(DragObject.transform.parent.transform.parent);
        fakeObj.transform.position = DragObject.transform.position;
        fakeObj.transform.SetAsFirstSibling();

        dragStartPosition = DragObject.transform.position;
        dragStartParent = DragObject.transform.parent;
        DragObject.transform.SetAsLastSibling();
        DragObject.GetComponent<CanvasGroup>().blocksRaycasts = false;

        if (beginDragAction != null)
        {
            beginDragAction();
        }
        isDragging = true;
    }


    public void OnDrag(PointerEventData eventData)
    {
        if (!isDraggable || eventData.button == PointerEventData.InputButton.Right || !isDragging)
        {
            return;
        }

        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, eventData.position,
            Camera.main, out pos);
        // The pointer is converted into this object's local rect space with the main camera, then
        // back to world space for DragObject.
        DragObject.transform.position = transform.TransformPoint(pos);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // eventData is null when called from OnApplicationFocus, so the button check is skipped
        // and the drag always ends.
        if (!isDraggable || eventData != null && eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        DragObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
        DragObject.transform.position = dragStartPosition;
        DragObject.transform.SetParent(dragStartParent);
        Destroy(fakeObj);
        isDragging = false;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && isDragging)
        {
            OnEndDrag(null);
        }
    }
}
