/*
 * One of a pair of difficulty buttons. Hovering a button turns its texts white, shows its header
 * and resets the partner in ButtonDifficultyInverse, so only one of the two looks selected.
 * Clicking plays the click sound if one is set, then runs the action given to Ctor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ButtonChangeDifficulty : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerClickHandler
{
    public Text nameDifficulty;
    public Text descriptionDifficulty;

    public ButtonChangeDifficulty ButtonDifficultyInverse;
    public GameObject header;

    AudioClip clickSound, selectSound;

    System.Action ClickAction;
    public System.Action UnselectAction;

    bool isSelect;

    public AudioClip ClickSound
    {
        get
        {
            return this.clickSound;
        }
        set
        {
            this.clickSound = value;
        }
    }

    public AudioClip SelectSound
    {
        get
        {
            return this.selectSound;
        }
        set
        {
            this.selectSound = value;
        }
    }

    /// <summary>
    /// Set on hover and cleared only when the partner is hovered.
    /// </summary>
    public bool IsSelect
    {
        get
        {
            return isSelect;
        }
    }

    public void Awake()
    {

        // Color32 takes 0..255 byte components and converts to Color on assignment.
        nameDifficulty.color = new Color32(0, 233, 252, 255);
        descriptionDifficulty.color = new Color32(0, 233, 252, 255);
        header.SetActive(false);

    }

    /// <summary>
    /// ClickAction stays null until Ctor is called, so a click before that only plays the sound.
    /// </summary>
    public void Ctor(System.Action buttonClickAction)
    {
        this.ClickAction = buttonClickAction;

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick();
    }

    public void OnClick()
    {
        if (clickSound != null)
        {
            SoundManager.StaticPlaySound(clickSound);
        }
        if (ClickAction != null)
        {
            ClickAction();
        }
    }



    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnter();
    }

    public void OnPointerEnter()
    {
        nameDifficulty.color = new Color(255, 255, 255, 255);
        descriptionDifficulty.color = new Color(255, 255, 255, 255);
        header.SetActive(true);
        // ButtonDifficultyInverse must be assigned, because hovering always resets it.
        ButtonDifficultyInverse.OnPointerExit();
        isSelect = true;
    }

    /// <summary>
    /// This is not an event handler, since the class does not implement IPointerExitHandler. The
    /// highlight therefore stays after the pointer leaves, until the partner is hovered.
    /// </summary>
    public void OnPointerExit()
    {
        nameDifficulty.color = new Color32(0, 233, 252, 255);
        descriptionDifficulty.color = new Color32(0, 233, 252, 255);
        header.SetActive(false);
        isSelect = false;
    }
}
