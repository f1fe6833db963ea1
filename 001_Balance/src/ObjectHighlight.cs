using System;
using UnityEngine;

/// <summary>
/// Template class for objects that could be Clicked and Highlighted.
/// Apply it for custom highlighters
/// </summary>
public class ObjectHighlight : MonoBehaviour
{
	/// <summary>
	/// Each event fires before the state update and the virtual hook, so handlers still see the
	/// previous IsMouseOver.
	/// </summary>
	public event Action OnClickCallback;
	public event Action HightLightOnCallback;
	public event Action HightLightOffCallback;

	/// <summary>
	/// Is related to current object highlighted?
	/// </summary>
	public bool Highlighted { get { return InputController.HighlightedObject == this; } }

	public bool IsMouseOver { get; private set; }

	/// <summary>
	/// Template
	/// </summary>
	public virtual void Init()
	{

	}

	protected virtual void OnClick()
	{ }
	protected virtual void OnHighlightOn()
	{ }
	protected virtual void OnHighlightOff()
	{ }

	public void Click()
	{
		if (OnClickCallback != null)
			OnClickCallback();

		OnClick();
	}

	public void HightLightOn()
	{
		if (HightLightOnCallback != null)
			HightLightOnCallback();

		// Set before OnHighlightOn so subclasses read the new value.
		IsMouseOver = true;
		OnHighlightOn();
	}

	public void HightLightOff()
	{
		if (HightLightOffCallback != null)
			HightLightOffCallback();

		IsMouseOver = false;
		OnHighlightOff();
	}
}
