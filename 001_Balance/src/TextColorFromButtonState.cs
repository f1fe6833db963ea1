/*
 * Each frame colours the Text on this object normalColor while the button is interactable and
 * disabledColor otherwise; a missing text or button does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextColorFromButtonState : MonoBehaviour
{
	[SerializeField]
	private Button button;

	[SerializeField]
	private Color disabledColor;

	[SerializeField]
	private Color normalColor;

	private Text text;

	void Start()
	{
		text = GetComponent<Text>();
	}

	void Update()
	{
		if (text != null && button != null)
		{
			if (button.interactable)
				text.color = normalColor;
			else
				text.color = disabledColor;
		}
	}
}
