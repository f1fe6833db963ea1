/*
 * A craft button with two visual states: active, with color sprites and the active text color, and
 * inactive, with grey sprites and the inactive text color. Show and Enable reload the localized
 * label and clear the animator's isClicked flag. Play starts the click animation, blanks the label
 * and blocks further clicks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CraftButtonUI : MonoBehaviour
{
    [SerializeField]
    private Image backgroundImage;
    
    [SerializeField]
    private Image                 playCircleImage;
    
    [SerializeField]
    private Sprite           greyBackground;
    
    [SerializeField]
    private Sprite                colorBackground;
    
    [SerializeField]
    private Sprite                greyPlayCircle;
    
    [SerializeField]
    private Sprite                colorPlayCircle;

    [SerializeField]
    private Button                button;
	
    [SerializeField]
    private Animator              animator;
	
    [SerializeField]
    private Text                  textObj;
    
    /// <summary>
    /// A localization key; the shown label is always LC.T of it.
    /// </summary>
    [SerializeField]
    private string                text;

    [SerializeField]
    private Color                 activeColor;
    
    [SerializeField]
    private Color                 inactiveColor;

    public Animator Animator
    {
        get { return animator; }
    }

    public void Show(bool show)
    {
        textObj.text = LC.T(text);
        animator.SetBool("isClicked", false);
        // Show does not change button.interactable, so after Play only Enable makes the button
        // clickable again.
        gameObject.SetActive(show);
    }

    public void Enable(bool enable)
    {
        animator.SetBool("isClicked", false);
        button.interactable = enable;
        textObj.text = LC.T(text);
        // The sprites and text color are chosen together, so background, circle and label always
        // match the interactable state.
        if (!enable)
        {
            backgroundImage.sprite = greyBackground;
            playCircleImage.sprite = greyPlayCircle;
            textObj.color = inactiveColor;
        }
        else
        {
            backgroundImage.sprite = colorBackground;
            playCircleImage.sprite = colorPlayCircle;
            textObj.color = activeColor;
        }
    }

    public void Play()
    {
        animator.SetBool("isClicked", true);
        // The label is blanked while the click animation plays; Show or Enable restores it.
        textObj.text = String.Empty;
        button.interactable = false;
    }
}
