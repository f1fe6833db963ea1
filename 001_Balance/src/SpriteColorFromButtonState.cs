/*
 * Each frame tints the SpriteRenderer and the Image on this object, whichever exist: normalColor
 * while the button is interactable and disabledColor otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteColorFromButtonState : MonoBehaviour
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Color disabledColor;

    [SerializeField]
    private Color normalColor;

    private SpriteRenderer sprite;
    private Image image;

    /// <summary>
    /// Components are looked up once. A missing one stays null and Update skips it, and Update does
    /// nothing when no button is assigned.
    /// </summary>
    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
        image = GetComponent<Image>();
    }

    void Update()
    {
        if (sprite != null && button != null)
        {
            if (button.interactable)
                sprite.color = normalColor;
            else
                sprite.color = disabledColor;
        }

        if (image != null && button != null)
        {
            if (button.interactable)
                image.color = normalColor;
            else
                image.color = disabledColor;
        }
    }
}
