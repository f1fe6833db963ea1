/*
 * Shows a large status-effect icon. Ctor sets the sprite, the tutorial anchor name and the tooltip
 * text, then blinks the icon through GamePanel unless force is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
#pragma warning disable 649

public class EffectIconBigUI : MonoBehaviour 
{
    #region Fields
    [HideInInspector]
    public Balance.Effect effect;

    [SerializeField]
    private Image light;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TutorialTooltipPlace tooltipPlace;
    [SerializeField]
    private int blinkTimes = 3;
    [SerializeField]
    private float blinkSpeed = 0.05f;
    [SerializeField]
    private float blinkMinValue;
    #endregion

    #region Funcions
    public void Ctor(Balance.Effect effect, bool force)
    {
        icon.sprite = effect.Icon;
        this.effect = effect;
        if (tooltipPlace != null)
            tooltipPlace.placeName = "effect_" + effect.name;
        // Needs a DescriptionToolTip on the same object; its Text setter shows this string as
        // given, without translation.
        GetComponent<DescriptionToolTip>().Text = effect.FullDescription;

        // force skips the blink, so the icon appears without drawing attention.
        if (force)
            return;

        Appear();
    }

    protected virtual void Appear()
    {
        SceneObj<GamePanel>.SceneInstance.BlinkUnscaled(gameObject,
            blinkTimes, blinkSpeed, blinkMinValue);
    }
    #endregion
}
