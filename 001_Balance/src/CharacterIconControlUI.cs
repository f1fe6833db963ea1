/*
 * Extends the hero portrait with a health slider whose icon colour tracks health, a hotkey label,
 * a selection frame and scale animation, and one icon for visible effects. Ctor must run first,
 * because it sets the hero, highlighter, health process, effect tooltip and button. After that,
 * each frame updates the health process, runs the base portrait update, greys out a dead hero and
 * refreshes the effect icon, blinking when the set of effects changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Balance;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class CharacterIconControlUI : CharacterIconBaseUI
{
    [SerializeField]
    private Image healthIcon;

    [SerializeField]
    private Slider health;

    [SerializeField]
    private Image persIcon;

    [SerializeField]
    private Image persFrameImage;

    [SerializeField]
    private Image hotKeyFrameImage;

    [SerializeField]
    private Sprite selectedFrame;

    [SerializeField]
    private Sprite unselectedFrame;

    [SerializeField]
    private Image effectIcon;

    [SerializeField]
    private Sprite manyEffectsIcon;
    
    [SerializeField]
    private Vector3 selectedScale = new Vector3(0.8f,0.8f, 1);
    
    [SerializeField]
    private Text hotKeyNumber;

    [SerializeField]
    private float duration = 0.5f;

    private Vector3 startScale = Vector3.one;

    public int HotKey
    {
        get
        {
            // Parses the label text as an integer and throws FormatException when it is not a
            // number.
            return Convert.ToInt32(hotKeyNumber.text);
        }
    }

    public void SetKeyText(string text)
    {
        if(hotKeyNumber != null)
            hotKeyNumber.text = text;
    }

    private string defaultKey;

    public void Ctor(Hero character)
    {
        characterHighlighter = character.GetComponent<ObjectHighlight>();
        CurrentCharacter = character;
        Stats stats = character.Entity.stats;
        process = new IconSliderProcess(health, stats[StatType.Health], healthIcon);

        effectIconTooltip = effectIcon.GetComponent<DescriptionToolTip>();
        // The tooltip's inspector key is kept as the caption for the many-effects icon.
        defaultKey = effectIconTooltip.TextLocalizationKey;
        SetHeroButton(character);
        // force suppresses the blink for effects already present at setup.
        FillEffects(true);
        // Recorded so deselection can scale back to the starting size.
        startScale = gameObject.transform.localScale;
    }

    private StatSliderProcess process;

    protected override void Update()
    {
        if (process != null)
            process.Update();

        base.Update();
        DeadIcon();
        FillEffects();
    }

    /// <summary>
    /// Once the hero is dead, this runs every frame, disabling the button, greying the frame and
    /// hiding the hotkey frame's parent; nothing reverses it.
    /// </summary>
    void DeadIcon()
    {
        if (!CurrentCharacter.IsDead)
            return;

        persFrameImage.sprite = selectedFrame;
        hotKeyFrameImage.transform.parent.SetActive(false);
        characterButton.interactable = false;
        persFrameImage.color = Color.gray;
    }

    void FillEffects(bool force = false)
    {
        var oldEffects = activeEffects;
        // Hidden effects are dropped, and so is Madness, because the base class shows it through
        // the portrait.
        var currentEffects = CurrentCharacter.Entity.Effects.Where(effect => !effect.effect.hidden && !(effect.effect is Madness)).Select(effect => effect.effect);
        int actualEffectsCount = currentEffects.Count();
        // One effect shows its own icon and text, none hides the icon, and several show a shared
        // icon with the localized default caption.
        if (actualEffectsCount == 1)
        {
            effectIcon.gameObject.SetActive(true);
            SetEffectIcon(currentEffects.First().Icon, currentEffects.First().FullDescription);
        }
        else if (actualEffectsCount == 0)
        {
            effectIcon.gameObject.SetActive(false);
        }
        else if (actualEffectsCount > 1)
        {
            effectIcon.gameObject.SetActive(true);
            SetEffectIcon(manyEffectsIcon, LC.T(defaultKey));
        }

        activeEffects = currentEffects.ToList();

        // Two sets count as the same when their counts match and each old effect appears in the
        // new list, whatever the order.
        Func<bool> isEffectsSame = () =>
        {
            if (oldEffects.Count() != actualEffectsCount)
                return false;
            foreach (var effect in oldEffects)
            {
                if (!activeEffects.Contains(effect))
                    return false;
            }
            return true;
        };

        // An unchanged non-empty set returns early. On the first call oldEffects is null, so this
        // test is skipped.
        if(actualEffectsCount > 0 && oldEffects != null && oldEffects.Any() && isEffectsSame())
            return;

        if (actualEffectsCount == 1)
        {
            var effect = activeEffects.First();
            effectIcon.gameObject.SetActive(true);
            SetEffectIcon(effect.Icon, effect.FullDescription);
        }

        // Going from zero effects to one blinks both the portrait back and the effect icon;
        // dropping to zero, or a forced call, does not blink.
        if (!force && actualEffectsCount > 0)
        {
            characterBlinking = StartCoroutine(CharacterIconBlinking());
            coroutine = GamePanel.SceneInstance.StartBlinking(Enumerable.Repeat(effectIcon.gameObject, 1));
        }
    }

    void SetEffectIcon(Sprite icon, string text)
    {
        effectIcon.sprite = icon;
        effectIconTooltip.Text = text;
    }

    private IEnumerable<Balance.Effect> activeEffects;

    private DescriptionToolTip effectIconTooltip;
    private Coroutine scaleCoroutine;

    public void SelectDeselect(bool selected)
    {
        StartCoroutine(SelectDeselectCoroutine(selected));
    }

    IEnumerator SelectDeselectCoroutine(bool selected)
    {
        Color taskColor = taskIcon.color;
        Color persColor = persIcon.color;
        // Unselected portraits drop to half opacity.
        taskColor.a = !selected ? 0.5f : 1;
        persColor.a = !selected ? 0.5f : 1f;
        taskIcon.color = taskColor;
        persIcon.color = persColor;
        persFrameImage.sprite = !selected ? unselectedFrame : selectedFrame;
        hotKeyFrameImage.sprite = !selected ? unselectedFrame : selectedFrame;

        // Waits for a running scale animation to finish so two animations never drive the scale at
        // once.
        while (scaleCoroutine != null)
            yield return null;

        if (selected)
            scaleCoroutine = StartCoroutine(DoScaleUnscaled(selectedScale, duration));
        else
            scaleCoroutine = StartCoroutine(DoScaleUnscaled(startScale, duration));
        yield return null;
    }

    /// <summary>
    /// Uses unscaled time so the scaling still runs when the game's time scale is zero.
    /// Vector3.Lerp clamps its ratio, so an overshoot on the last frame lands exactly on
    /// targetScale.
    /// </summary>
    IEnumerator DoScaleUnscaled(Vector3 targetScale, float duration)
    {
        float time = 0f;
        Vector3 start = transform.localScale;
        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            float ratio = time / duration;
            transform.localScale = Vector3.Lerp(start, targetScale, ratio);
            yield return null;
        }

        // Clearing this releases any SelectDeselectCoroutine waiting above.
        scaleCoroutine = null;
    }
}
