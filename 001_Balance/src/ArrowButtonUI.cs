/*
 * Wraps a button so its interactable state can be read and set, showing the dark arrow image only
 * while the button is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowButtonUI : MonoBehaviour {

	[SerializeField] Image darkArrow;
	[SerializeField] Button button;

	public bool Active {
		get {
			return button.interactable;
		}
	}

	public void Activate(bool enable) {
		button.interactable = enable;
		darkArrow.SetActive(!button.interactable);
	}
}
