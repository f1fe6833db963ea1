/*
 * Plays the game settings' button-click sound when the left or right mouse button is released
 * while the pointer enter and exit events mark this element as hovered.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonClickSound : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private bool isMouseOver;
		
	public void OnPointerEnter(PointerEventData eventData)
	{
		isMouseOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		isMouseOver = false;
	}

	private void Update()
	{
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
		{
			if (isMouseOver)
			{
				SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
			}
		}
	}
}
