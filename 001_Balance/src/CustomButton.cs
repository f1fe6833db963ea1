/*
 * Extends the UI button with a chosen set of pointer buttons that may click it, a click sound
 * played on press, touch-down and touch-up events, and optional press-and-hold auto-repeat.
 * Pointer down increments touchEventTrigger, while pointer up, disabling and application pause
 * decrement it. The trigger's callback gets true for a touch start, which raises onTouchDown and
 * schedules AutoClick. It gets false for a release, which stops the repeat and raises onTouchUp.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomButton : Button
{
    public List<PointerEventData.InputButton> clickButtonsType = new List<PointerEventData.InputButton>()
    { PointerEventData.InputButton.Left };
    [SerializeField] protected ClickSoundType clickSoundType = ClickSoundType.Default;
    public AudioClip clickSound;

    public bool autoClickable;
    public float autoClickInitDelay = 1f;
    public float autoClickRepeatRate = 0.3f;

    public ButtonClickedEvent onTouchDown;
    public ButtonClickedEvent onTouchUp;

    public enum ClickSoundType
    {
        Default,
        Custom,
        None
    }

    private ZeroCounterTrigger touchEventTrigger;

    /// <summary>
    /// Replaces the base click handling so any button in clickButtonsType, not only the left one,
    /// fires onClick.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if(clickButtonsType.Contains(eventData.button))
            if (IsActive() && IsInteractable())
                onClick.Invoke();
    }


    protected override void Awake()
    {
        base.Awake();
        touchEventTrigger = new ZeroCounterTrigger((bool touch) =>
        {
            if (touch)
            {
                onTouchDown.Invoke();
                if (autoClickable)
                {
                    CancelInvoke("AutoClick");
                    // AutoClick is found by name, so renaming the method stops the repeats. With
                    // the defaults it first fires after 1 second, then every 0.3 seconds.
                    InvokeRepeating("AutoClick", autoClickInitDelay, autoClickRepeatRate);
                }
            }
            else
            {
                if (autoClickable)
                {
                    CancelInvoke("AutoClick"); 
                }
                onTouchUp.Invoke(); 
            }
        });
        SetClickSoundBasedOnType();
    }

    /// <summary>
    /// Default takes the clip from UISettings, and only when a MusicManager exists; Custom and None
    /// keep whatever clip the field already holds.
    /// </summary>
    void SetClickSoundBasedOnType()
    {
        switch (clickSoundType)
        {
            case ClickSoundType.Default:
                if (SingletonComponent<MusicManager>.Instance != null && Balance.SingletonBalanceObject<Balance.UISettings>.Instance)
                {
                    clickSound = Balance.SingletonBalanceObject<Balance.UISettings>.Instance.clickSound;
                }
                break;
            case ClickSoundType.None:
                break;
        }
    }

    void PlaySound()
    {
        if (clickSound != null && SingletonComponent<SoundManager>.Instance != null)
        {
            SingletonComponent<SoundManager>.Instance.PlaySound(clickSound);
        }
    }

	public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        if (IsInteractable())
        {
            PlaySound();

            ++touchEventTrigger;
        }
    }

    void AutoClick()
    {
        if (IsInteractable()) onClick.Invoke();
        else CancelInvoke("AutoClick");
    }

    /// <summary>
    /// Releasing here ends a held press when the button is hidden, so repeats stop and onTouchUp
    /// still fires.
    /// </summary>
    protected override void OnDisable()
    {
        if (touchEventTrigger != null)
            --touchEventTrigger;
        
        base.OnDisable();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        --touchEventTrigger;
        base.OnPointerUp(eventData);
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
            if (touchEventTrigger != null)
                --touchEventTrigger;
    }
}
