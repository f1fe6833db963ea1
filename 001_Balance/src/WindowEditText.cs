/*
 * Yes/no window with a text field whose text goes to onTextConfirm subscribers after the confirm
 * action runs. When textRequired is set, the confirm button is disabled and OnYes does nothing
 * while the field is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class WindowEditText : WindowYesNo
{
	[SerializeField]
	protected InputField inputField;

	[HideInInspector]
	public bool textRequired = false;

	private Action<string> m_onTextConfirm = (string a) => { };

	public event System.Action<string> onTextConfirm
	{
		add 
		{
			lock (this)
			{
				m_onTextConfirm += value;
			}
		}

		remove 
		{
			lock (this)
			{
				m_onTextConfirm -= value;
			}
		}
	}

	public void Init (MessageBox.YesNo p, string inputText, bool textRequired = false)
	{
		inputField.text = inputText;
		this.textRequired = textRequired;
		Init (p);

		// Applies the required-text rule to the confirm button for the initial text.
		OnTextChanged ();
	}

	public void Init (MessageBox.Ok p, string inputText, bool textRequired = false)
	{
		inputField.text = inputText;
		this.textRequired = textRequired;
		Init (p);

		OnTextChanged ();
	}

	public void SetTextLimit(int limit)
	{
		inputField.characterLimit = limit;
	}

	public override void OnYes ()
	{
		if (textRequired && string.IsNullOrEmpty(inputField.text))
		{
			return;
		}

		// Read before base.OnYes closes the window and runs the confirm action.
		string receivedStr = inputField.text;
		base.OnYes ();
		m_onTextConfirm (receivedStr);
	}

	public virtual void OnTextChanged()
	{
		if (!textRequired)
			return;

		if (!confirmBtn)
			return;

		confirmBtn.interactable = !string.IsNullOrEmpty (inputField.text);
	}
}
