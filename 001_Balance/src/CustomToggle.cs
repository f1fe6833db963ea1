/*
 * Toggle that raises onTouchDown and onTouchUp while interactable and plays a click sound after
 * each click, falling back to the UISettings clip when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomToggle : Toggle
{
    public AudioClip clickSound;

    public Button.ButtonClickedEvent onTouchDown;
    public Button.ButtonClickedEvent onTouchUp;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        if (IsInteractable()) onTouchDown.Invoke();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        if (IsInteractable()) onTouchUp.Invoke();
    }

    /// <summary>
    /// Swaps in an empty ToggleEvent while isOn is set, so listeners are not told about this
    /// initial state, then restores them.
    /// </summary>
    public void SetInitState(bool isOn)
    {
        var onValueChangedEvent = onValueChanged;
        onValueChanged = new ToggleEvent();
        this.isOn = isOn;
        onValueChanged = onValueChangedEvent;
    }

	void PlaySound(){
		if(clickSound == null)               
			clickSound = Balance.SingletonBalanceObject<Balance.UISettings>.Instance.clickSound;
		if (SingletonComponent<SoundManager>.Instance != null)
			SingletonComponent<SoundManager>.Instance.PlaySound(clickSound);
	
	}

	public override void OnPointerClick (PointerEventData eventData)
	{
		base.OnPointerClick (eventData);
		PlaySound ();
		
	}
}
