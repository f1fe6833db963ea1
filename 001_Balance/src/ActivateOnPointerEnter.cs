/*
 * Shows the serialized tooltip object while the pointer is over this UI element and hides it when
 * the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ActivateOnPointerEnter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject tooltip;

    public void OnPointerEnter(PointerEventData eventData)
    {
        tooltip.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tooltip.gameObject.SetActive(false);
    }
}
