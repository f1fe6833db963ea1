/*
 * Drop target that moves a dragged item image into the selected character's items pool.
 * Right-button drags and images already being removed are ignored.
 */
using Balance;
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryGridDropUI : MonoBehaviour, IDropHandler
{
	public void OnDrop(PointerEventData eventData)
	{
		var image = eventData.pointerDrag.GetComponent<ItemImage>();
		if (image == null || image.Removing || eventData.button == PointerEventData.InputButton.Right)
		{
			return;
		}
		image.PutInInventory(SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool.Pool);
	}
}
