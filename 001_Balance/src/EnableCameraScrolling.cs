/*
 * Tells the InputController that the camera was scrolled whenever this element is dragged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EnableCameraScrolling : MonoBehaviour, IDragHandler, IEventSystemHandler
{
	public void OnDrag(PointerEventData eventData)
	{
		SingletonComponent<InputController>.Instance.NotifyCameraScrolled();
	}
}
