/*
 * Drives one hero's portrait: each frame UpdateIcon reads the hero's potential and active task,
 * item to use, health, effects and anabiosis, and switches between static and animated task icons,
 * progress bars, portrait sprites and the cancel button. Clicking the hero button selects that
 * hero. A double click, while the pointer stays down over the button of the already current hero,
 * re-sends the selection every frame. Low health loops a red background blink through GamePanel,
 * with characterBlinking marking a running blink. CurrentCharacter must be set before Update runs,
 * since UpdateIcon dereferences it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniLinq;
using DG.Tweening;

public class CharacterIconBaseUI : MonoBehaviour
{
    [SerializeField]
    protected DescriptionToolTip taskDescription;
    [SerializeField]
    protected Slider taskProgress;
    [SerializeField]
    protected Slider taskProgressAnimated;
    [SerializeField]
    protected Image taskIcon;
    [SerializeField]
    protected RawImageAnimator taskIconAnimated;
    [SerializeField]
    protected Image taskInvertedIcon;
    [SerializeField]
    protected Button characterButton;
    [SerializeField]
    protected RawImageAnimator anabiosisIcon;
    [SerializeField]
    private Image anabiosisSlider;
    [SerializeField]
    private Button cancelButton;
    [SerializeField]
    private Button cancelButtonAnimated;
    [SerializeField]
    protected GameObject charactersRedBack;

    /// <summary>
    /// Set by subclasses and handed to InputController as the highlighted object on pointer enter.
    /// </summary>
    protected ObjectHighlight characterHighlighter;

    /// <summary>
    /// Health strictly below this counts as alarming; with the default 10, a health of 9.5 starts
    /// the red blink.
    /// </summary>
    [SerializeField]
    protected float alarmHealthValue = 10;

    public Hero CurrentCharacter { get; protected set; }

    public Sprite Icon
    {
        set { characterButton.image.sprite = value; }
    }

    public bool IsMouseOverTaskButton { get; set; }

    public bool IsMouseOverHeroButton { get; set; }
    public bool IsPointerDownHero { get; set; }

    /// <summary>
    /// coroutine holds the GamePanel blinking routine; characterBlinking holds the wrapper
    /// coroutine and is null whenever no blink is running.
    /// </summary>
    protected Coroutine coroutine;
    protected Coroutine characterBlinking;

    protected virtual void Awake()
    {
        InputController.OnDoubleClick += OnDoubleClick;
    }

    protected virtual void OnDestroy()
    {
        InputController.OnDoubleClick -= OnDoubleClick;
    }

    protected virtual void Update()
    {
        UpdateIcon();

        // The double-click hold ends as soon as the pointer leaves the hero button or the left
        // button is released.
        if (!IsMouseOverHeroButton || !Input.GetMouseButton(0))
            IsPointerDownHero = false;

        if(IsMouseOverHeroButton && IsPointerDownHero && CurrentCharacter == InputController.CurrentCharacter)
        {
            InputController.CharacterSelected(CurrentCharacter, true);
        }
    }

    /// <summary>
    /// Any double click anywhere sets the flag; Update's checks limit its effect to a press over
    /// this hero's button.
    /// </summary>
    void OnDoubleClick()
    {
        IsPointerDownHero = true;
    }

    public void StopTaskAction()
    {
        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.doTaskClick);
        CurrentCharacter.Entity.CancelTask(false);
    }

    protected void SetHeroButton(Hero hero)
    {
        Icon = hero.Entity.Description.icon;
        // Clearing old listeners keeps repeated calls from stacking handlers.
        characterButton.onClick.RemoveAllListeners();
        characterButton.onClick.AddListener(() =>
        {
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
            if (InputController.CurrentCharacter != hero)
                InputController.CharacterSelected(hero, true);
        });
    }

    protected void UpdateIcon()
    {
        TaskInstance potentialTask = CurrentCharacter.Entity.PotentialTask;
        // The task icon is shown only for a potential task that is in progress and either
        // cancellable or not blocked by an active task; otherwise the weapon or movement icon is
        // shown.
        if (potentialTask == null || !potentialTask.PotenialInProgress
                                  || (!potentialTask.task.CanCancel && CurrentCharacter.Entity.ActiveTask != null))
            UpdateGaitIcon();
        else
        {
            UpdateTaskIcon(potentialTask);
        }

        Balance.Task itemToUse = CurrentCharacter.Entity.PotentialItemToUse;
        // Runs after the task icon update, so an item to use overrides whatever icon was set
        // above.
        if (itemToUse != null)
        {
            UpdateAnimatedTaskIcon(itemToUse.AnimatedIcon.texture, itemToUse.AnimatedIcon.framesPerSecond);
        }

        // Hides both bars after the calls above, which may have switched them on.
        if (CurrentCharacter.IsFallen)
        {
            taskProgress.SetActive(false);
            taskProgressAnimated.SetActive(false);
        }

        // switchOff false leaves the red back on after each cycle, and the cycle clears
        // characterBlinking, so the blink restarts every time it ends while health stays low.
        if (HeroAlarmHealth() && characterBlinking == null && !CurrentCharacter.IsFallen && CurrentCharacter.isActiveAndEnabled)
        {
            characterBlinking = StartCoroutine(CharacterIconBlinking(false));
        }
        // When the hero object is disabled, the red back is hidden and the blink marker cleared.
        if (characterBlinking != null && !CurrentCharacter.isActiveAndEnabled)
        {
            GamePanel.SceneInstance.StopBlinking(coroutine);
            charactersRedBack.SetActive(false);
            characterBlinking = null;
        }

        // The dead icon takes precedence over the madness and normal portraits, and it is
        // reapplied every frame.
        if (CurrentCharacter.IsDead)
            characterButton.image.sprite = B.gameSettings.visual.CharacterSetting.DeadCharacterIcon.asset;
        else
        {
            bool isMadness = CurrentCharacter.Entity.Effects.Any(effect => effect.effect is Madness);
            characterButton.image.sprite = isMadness
                ? CurrentCharacter.Entity.Description.madnessIcon
                : CurrentCharacter.Entity.Description.icon;
        }

        anabiosisIcon.SetActive(CurrentCharacter.IsInAnabiosis);
        anabiosisSlider.SetActive(CurrentCharacter.Entity.AnabiosisEntity != null);
        // The slider is active only when an AnabiosisEntity exists, which keeps the fuel read from
        // a null entity.
        if(anabiosisSlider.isActiveAndEnabled)
            anabiosisSlider.fillAmount = CurrentCharacter.Entity.AnabiosisEntity.NormalizeFuel;

        // The cancel button needs hovering and no pause, plus either a potential task with no
        // active task, or a cancellable active task with no pending decision.
        bool showCancelButton = IsMouseOverTaskButton;
        if (CurrentCharacter.Entity.ActiveTask == null)
            showCancelButton &= (potentialTask != null);
        else
            showCancelButton &= (CurrentCharacter.MakingDecision == null && CurrentCharacter.Entity.ActiveTask.task.CanCancel);
        cancelButtonAnimated.SetActive(showCancelButton && !GamePanel.ActivePause);
    }

    protected bool HeroAlarmHealth(Hero hero = null)
    {
        // A null argument means the current hero.
        hero = hero ?? CurrentCharacter;
        return hero.Entity.stats[Balance.StatType.Health].value < alarmHealthValue;
    }

    /// <summary>
    /// Switches to the animated bar and icon and hides the static bar.
    /// </summary>
    public void UpdateAnimatedTaskIcon(Texture texture, float framesPerSecond)
    {
        taskProgressAnimated.SetActive(true);
        taskProgress.SetActive(false);
        taskIconAnimated.SetActive(true);
        taskIconAnimated.SetTexture(texture, framesPerSecond);
    }

    void UpdateTaskIcon(TaskInstance activeTask)
    {
        if (activeTask.AnimatedIcon != null)
        {
            UpdateAnimatedTaskIcon(activeTask.AnimatedIcon.texture, activeTask.AnimatedIcon.framesPerSecond);
        }
        else
        {
            taskProgressAnimated.SetActive(false);
            taskProgress.SetActive(true);
            taskIcon.SetActive(true);
            taskIcon.sprite = activeTask.Icon;
        }

        taskDescription.Text = activeTask.task.FullDescription;
        taskProgressAnimated.GetComponent<DescriptionToolTip>().Text = activeTask.task.Caption;

        taskInvertedIcon.sprite = activeTask.InvertedIcon;
        // With a finite lifetime of 10 and 2.5 remaining, the static bar shows elapsed time 0.75
        // and the animated bar remaining time 0.25. An infinite lifetime leaves the static bar
        // full.
        taskProgress.maxValue = 1;
        taskProgress.value = taskProgress.maxValue;

        if (!activeTask.lifeTime.Infinite)
        {
            if(activeTask.AnimatedIcon == null)
                taskProgress.value = 1 - (float)(activeTask.lifeTime.remainTime / activeTask.lifeTime.time);
            else
                taskProgressAnimated.value = (float)(activeTask.lifeTime.remainTime / activeTask.lifeTime.time);
        }
    }

    /// <summary>
    /// Shows the current tool weapon if there is one. Otherwise it shows an animated movement icon,
    /// where running takes priority over walking, and idle is used when neither applies.
    /// </summary>
    void UpdateGaitIcon()
    {
        if (CurrentCharacter.Ammo.CurrentToolWeapon != null)
        {
            taskIcon.SetActive(true);
            taskIcon.sprite = CurrentCharacter.Ammo.CurrentToolWeapon.Icon;
            taskDescription.Text = CurrentCharacter.Ammo.CurrentToolWeapon.FullDescription;
        }
        else
        {
            taskDescription.TextLocalizationKey = "EmptyTaskHand";

            taskProgressAnimated.GetComponent<DescriptionToolTip>().TextLocalizationKey = "EmptyTaskHand";

            taskProgress.gameObject.SetActive(false);
            taskProgressAnimated.SetActive(true);
            if (CurrentCharacter.IsRunning)
            {
                KeyValuePair<Balance.AssetRef<Sprite>, float> animationIcon = B.gameSettings.visual.CharacterSetting.RunCharacterIcon;
                taskIconAnimated.SetTexture(animationIcon.Key.asset.texture, animationIcon.Value);
            }
            else if (CurrentCharacter.Goes)
            {
                KeyValuePair<Balance.AssetRef<Sprite>, float> animationIcon = B.gameSettings.visual.CharacterSetting.WalkCharacterIcon;
                taskIconAnimated.SetTexture(animationIcon.Key.asset.texture, animationIcon.Value);
            }
            else
            {
                KeyValuePair<Balance.AssetRef<Sprite>, float> animationIcon = B.gameSettings.visual.CharacterSetting.IdleCharacterIcon;
                taskIconAnimated.SetTexture(animationIcon.Key.asset.texture, animationIcon.Value);
            }
        }

        // Both progress bars are emptied whenever no task is shown.
        taskProgress.value = taskProgress.minValue;
        taskProgressAnimated.value = taskProgressAnimated.minValue;
    }

    /// <summary>
    /// Stops any earlier GamePanel blink, shows the red back and waits for one blink routine. It
    /// then leaves the back on or off as switchOff asks and clears characterBlinking so a new blink
    /// can start.
    /// </summary>
    protected IEnumerator CharacterIconBlinking(bool switchOff = true)
    {
        if (coroutine != null)
            GamePanel.SceneInstance.StopBlinking(coroutine);
        charactersRedBack.SetActive(true);
        coroutine = GamePanel.SceneInstance.StartBlinking(Enumerable.Repeat(charactersRedBack, 1));
        yield return coroutine;
        charactersRedBack.SetActive(!switchOff);
        characterBlinking = null;
    }

    public void BlinkRedBack(bool switchOff)
    {
        // Requests are ignored while a blink is already running.
        if (characterBlinking == null)
        {
            characterBlinking = StartCoroutine(CharacterIconBlinking(switchOff));
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A fallen hero's portrait neither sets nor clears the highlight.
        if (CurrentCharacter.IsFallen) return;
        InputController.HighlightedObject = characterHighlighter;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (CurrentCharacter.IsFallen) return;
        InputController.HighlightedObject = null;
    }
}
