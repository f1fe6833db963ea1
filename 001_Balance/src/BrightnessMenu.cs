/*
 * Brightness menu. The slider works in 0..maxValue while the profile stores a 0..1 fraction, and
 * every change tints brightBack a grey between brightColorMin and brightColorMax. The value
 * reaches PlayerProfile only on apply or close, and both of these also destroy the menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BrightnessMenu : MonoBehaviour
{
    public GameObject brightOptions;

    public GameObject brightBack;

    public Slider brightness;

    public Action onClose;

    public float brightColorMin = 0.3f;
    public float brightColorMax = 1f;

    private void Awake()
    {
        BrightnessUpdate();
    }

    private void Update()
    {

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            // The arrow keys step the slider by one unit, and Slider clamps the value to its
            // range.
            brightness.value -= 1;
            BrightnessChanged();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            brightness.value += 1;
            BrightnessChanged();
        }
    }

    #region Handlers

    public void BrightnessChanged()
    {
        // Example: a slider value of 5 with a max of 10 gives t = 0.5, so the grey is Lerp(0.3, 1,
        // 0.5) = 0.65.
        float colorFactor = Mathf.Lerp(brightColorMin, brightColorMax, brightness.value / brightness.maxValue);

        brightBack.GetComponent<Image>().color = new Color(colorFactor, colorFactor, colorFactor, 1);
    }

    void BrightnessUpdate()
    {
        brightness.value = PlayerProfile.Brightness * brightness.maxValue;
        BrightnessChanged();
    }
    public void BrightnessApply()
    {
        PlayerProfile.Brightness = brightness.value / brightness.maxValue;
        if (onClose != null)
        {
            onClose();
        }

        Destroy (this.gameObject);
    }

    public void BrightnessCloseClicked()
    {
        BrightnessApply();
    }
    #endregion
}
