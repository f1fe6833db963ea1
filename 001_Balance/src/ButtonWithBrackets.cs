/*
 * Menu button framed by two bracket images. Hovering selects it and shows the brackets. Holding a
 * mouse button over it, or holding Space or Return, squeezes the layout spacing from normalOffset
 * to clickedOffset, and clicking runs the action given to Ctor. SetActiveButton fades the content
 * to half alpha and, while the button is inactive, blocks pointer clicks and bracket changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ButtonWithBrackets : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField]
    private Image leftBracket;

    [SerializeField]
    private Image rightBracket;

    [SerializeField]
    private HorizontalLayoutGroup layout;

    [SerializeField]
    private Text caption;

    [SerializeField]
    private GameObject content;

    AudioClip clickSound, selectSound;

    float leftStartPos;

    float rightStartPos;

    float leftBracketOffset;

    float rightBracketOffset;

    [SerializeField]
    private float clickedOffset = 8f;

    [SerializeField]
    private float normalOffset = 16f;

    System.Action ClickAction;
    public System.Action UnselectAction;

    bool isSelect;
    bool isActive = true;
    bool isPointerAbove;

    /// <summary>
    /// Only the pointer path checks isActive; calling the public OnClick directly runs even on an
    /// inactive button.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (isActive)
        {
            OnClick();
        }
    }

    public AudioClip ClickSound
    {
        get{ return this.clickSound;}
        set{ this.clickSound = value;}
    }

    public AudioClip SelectSound
    {
        get{ return this.selectSound;}
        set{ this.selectSound = value;}
    }

    public bool IsActive
    {
        get{ return isActive;}
    }

    public bool IsSelect
    {
        get { return isSelect;}
    }
        
    void Start()
    {

        leftBracket.SetActive(false);
        rightBracket.SetActive(false);

    }

    public void Ctor(System.Action buttonClickAction)
    {
        this.ClickAction = buttonClickAction;
    }

    void Update()
    {
        // Space and Return are not tied to the pointer or to selection, so every such button on
        // screen squeezes while either key is held.
        if ((Input.GetMouseButton(0) && isPointerAbove) || (Input.GetMouseButton(1) && isPointerAbove) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return))
        {
            layout.spacing = clickedOffset;
        } 
        else
        {
            layout.spacing = normalOffset;
        }

    }

    public void SetActiveButton(bool active)
    {
        isActive = active;

        if (active)
        {
            // The fade takes 0.1 seconds through DOTween, but the isActive flag changes at once.
            content.DOFade (1f, 0.1f);
        }
        else
        {
            content.DOFade (0.5f,0.1f);
        }
    }
    #region Handlers

    public void OnPointerEnter(PointerEventData eventData)
    {
        Select (true);
        isPointerAbove = true;
    }

    /// <summary>
    /// Leaving the button does not deselect it; the brackets stay until Select(false) or a click.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerAbove = false;
    }

    private void ShowBrackets(bool state)
    {
        if (!isActive)
        {
            return;
        }
        leftBracket.SetActive(state);
        rightBracket.SetActive(state);
    }

    /// <summary>
    /// Selecting runs UnselectAction and plays the select sound before the brackets appear;
    /// deselecting skips both. isSelect is updated even when an inactive button ignores the bracket
    /// change.
    /// </summary>
    public void Select(bool select)
    {
        if (select)
        {
            if (UnselectAction != null)
            {
                UnselectAction();
            }

            if (selectSound != null)
            {
                SoundManager.StaticPlaySound(selectSound);
            }
        }

        ShowBrackets(select);
        isSelect = select;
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

        // Restores the spacing immediately and hides the brackets, but leaves isSelect unchanged.
        layout.spacing = normalOffset;

        ShowBrackets(false);
    }
    #endregion
}
