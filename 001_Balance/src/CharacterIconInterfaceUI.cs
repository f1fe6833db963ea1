/*
 * Drives the selected hero's status panel: health, food, stamina and warmth sliders, trend arrows
 * for warmth, stamina and food, effect and madness icons, the map, inventory and tools buttons,
 * and the outdoor snow overlay and storm sound. Ctor runs on each selection change from
 * CharacterMoveController; it rebuilds the slider processes and arrows and resets the arrow
 * baseline. Unity's Update handles snow and effect icons every frame. UpdateTime, registered with
 * the game scheduler, accumulates time and refreshes sliders and arrows once per
 * arrowsRefreshPeriod. Arrow counts come from ChangeStatus, which compares each stat with the
 * value stored in statValues at the previous refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniLinq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterIconInterfaceUI : CharacterIconBaseUI, IUpdatable
{
	/// <summary>
	/// Per-second rate thresholds that ChangeStatus multiplies by arrowsRefreshPeriod. With the
	/// defaults, a change of at most 0.6 per period gives one arrow, up to 1.5 gives two, and above
	/// 1.5 gives three.
	/// </summary>
	public float               stageTwo                   = 0.2f;
	public float               stageThree                 = 0.5f;
	/// <summary>
	/// Seconds between slider and arrow refreshes in UpdateTime; it also scales the stage
	/// thresholds above.
	/// </summary>
	public float               arrowsRefreshPeriod        = 3f;
	/// <summary>
	/// A change smaller than this that would reverse the arrows currently shown is ignored, and
	/// both the previous arrows and the previous baseline are kept.
	/// </summary>
	public float               deltaArrowStateValueChanged = 0.1f;

	[SerializeField] private Image     healthIcon;
	[SerializeField] private Slider    health;
	[SerializeField] private Slider    warmth;
	[SerializeField] private Slider    food;
	[SerializeField] private Slider    stamina;
	[SerializeField] private EffectsContainerUI madnessContainer;
	[SerializeField] private EffectsContainerUI effectContainer;

	[SerializeField] private GameObject ArrowGreen;
	[SerializeField] private GameObject ArrowRed;

	[SerializeField] private GameObject ArrowsWarmth;
	[SerializeField] private GameObject ArrowsStamina;
	[SerializeField] private GameObject ArrowsFood;
	[SerializeField] private Button     mapButton;
	[SerializeField] private Button     inventoryButton;
	[SerializeField] private Button     toolsWindowButton;
	[SerializeField] private Text       heatText;
	[SerializeField] private Text       foodText;
	[SerializeField] private Text       staminaText;
    [SerializeField] private Animator   snowParticles;
    [SerializeField] private float      snowDelayAppear;
    [SerializeField] private float      snowAppearTime;

    public EffectsContainerUI MadnessContainer => madnessContainer;
	
	/// <summary>
	/// Stat values at the last arrow refresh, the baseline ChangeStatus diffs against; seeded on
	/// the first Ctor and rewritten by every UpdateArrows.
	/// </summary>
	private Dictionary<Balance.StatType, double> statValues = new Dictionary<Balance.StatType, double>();
	/// <summary>
	/// Set by Ctor so that refreshes right after a selection show no arrows and only re-baseline
	/// statValues; cleared in UpdateTime after an arrow refresh.
	/// </summary>
	private bool                                 ChangedCharacter;
	private double                               currentPeriodTime           = 0;
	/// <summary>
	/// Signed arrow count last shown per stat: positive lights green arrows, negative lights red
	/// ones, ranging from -3 to 3.
	/// </summary>
	private int                       currentArrowsWarmth  = 0;
	private int                       currentArrowsStamina = 0;
	private int                       currentArrowsFood    = 0;

	private List<GameObject> heatRedArrows    = new List<GameObject>();
	private List<GameObject> staminaRedArrows = new List<GameObject>();
	private List<GameObject> foodRedArrows    = new List<GameObject>();
	
	private List<GameObject> heatGreenArrows    = new List<GameObject>();
	private List<GameObject> staminaGreenArrows = new List<GameObject>();
	private List<GameObject> foodGreenArrows    = new List<GameObject>();

	/// <summary>
	/// Hero seen by the previous UpdateTime; a mismatch forces an arrow refresh without waiting for
	/// the period.
	/// </summary>
	private Hero               heroOnLastFrame;
	/// <summary>
	/// Slider drivers rebuilt in Ctor; null until the first selection, which makes UpdateTime
	/// return early.
	/// </summary>
	private StatSliderProcess[] processes;
	/// <summary>
	/// Animator under the hovered map button; UpdateTime keeps forcing it to play until the pointer
	/// leaves.
	/// </summary>
	private RawImageAnimator playingRawAnimator;

    private AudioSource source;
    /// <summary>
    /// True while the snow overlay is shown or fading in, so AppearSnow and DisapearSnow act only
    /// when the state flips.
    /// </summary>
    private bool snowAppered;
    /// <summary>
    /// Running fade coroutine, nulled by the coroutine itself when done; stopped before the
    /// opposite fade starts.
    /// </summary>
    private Coroutine snowCoroutine;

    protected override void Awake()
	{
		base.Awake();
		
		// Ctor runs on every selection change; the handler is removed again in OnDestroy.
		SceneObj<CharacterMoveController>.SceneInstance.OnChangeSelection += Ctor;

		mapButton.onClick.AddListener(() => SceneObj<GamePanel>.SceneInstance.ShowMap());
		inventoryButton.onClick.AddListener(() => SceneObj<GamePanel>.SceneInstance.ShowInventory());
		// The tools window opens with no task holder, for the entity of InputController's current
		// character at click time.
		toolsWindowButton.onClick.AddListener(() =>
		                                      SceneObj<GamePanel>.SceneInstance.ShowToolsWindow(show: true,
		                                                                                        taskHolder: null,
		                                                                                        character: InputController.CurrentCharacter.Entity));
		heatText.text    = LC.T("warmthCaption");
		foodText.text    = LC.T("satietyCaption");
		staminaText.text = LC.T("staminaCaption");

		// Three red and three green arrows per stat group; InitArrows destroys and recreates them
		// on every selection.
		heatRedArrows    = InstantiateArrows(parent: ArrowsWarmth,  count: 3, isIncrease: false);
		staminaRedArrows = InstantiateArrows(parent: ArrowsStamina, count: 3, isIncrease: false);
		foodRedArrows    = InstantiateArrows(parent: ArrowsFood,    count: 3, isIncrease: false);
		
		heatGreenArrows    = InstantiateArrows(parent: ArrowsWarmth,  count: 3, isIncrease: true);
		staminaGreenArrows = InstantiateArrows(parent: ArrowsWarmth, count: 3, isIncrease: true);
		foodGreenArrows    = InstantiateArrows(parent: ArrowsWarmth,    count: 3, isIncrease: true);

		// Registers this IUpdatable with the game scheduler's post-update pass.
		R.game.scheduler.SchedulePostUpdate(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		SceneObj<CharacterMoveController>.SceneInstance.OnChangeSelection -= Ctor;
	}

	public void OnMapPointerEnter(BaseEventData data)
	{
		PointerEventData d = (PointerEventData) data;
		// Play set here is re-asserted by UpdateTime each tick until OnMapPointerExit clears the
		// reference.
		playingRawAnimator = d.pointerEnter.GetComponentInChildren<RawImageAnimator>();
		playingRawAnimator.Play = true;
	}

	public void OnMapPointerExit(BaseEventData data)
	{
		PointerEventData d = (PointerEventData) data;
		d.pointerEnter.GetComponentInChildren<RawImageAnimator>().Play = false;
		playingRawAnimator = null;
	}

	public void Ctor(Hero character)
	{
		// When switching to another hero while the icon is blinking, the blink is stopped and the
		// red backing is set from the new hero's alarm-health state.
		if (CurrentCharacter != character && characterBlinking != null)
		{
			SceneObj<GamePanel>.SceneInstance.StopBlinking(coroutine);
			charactersRedBack.SetActive(HeroAlarmHealth(character));
			characterBlinking = null;
		}

		madnessContainer.CharacterChanged();
		effectContainer.CharacterChanged();
		characterHighlighter = character.GetComponent<ObjectHighlight>();
		CurrentCharacter     = character;
		var stats = character.Entity.stats;
		int i;
		if (processes != null)
		{
			for (i = 0; i < processes.Count(); i++)
			{
				processes[i] = null;
			}
		}

		// Each blinking slider flashes only its child named Critical.
		Func<Slider, IEnumerable<GameObject>> blinkTarget = slider =>
		{
			return Enumerable.Repeat(slider.transform.FindChild("Critical").gameObject, 1);
		};

		// Health updates an icon, while food, stamina and warmth blink their Critical child
		// against alarmHealthValue.
		processes = new StatSliderProcess[]
		           {
		           new IconSliderProcess(slider: health, 
		                                 stat: stats[Balance.StatType.Health],
		                                 icon: healthIcon),
		           new BlinkSliderProcess(slider: food,   
		                                  stat: stats[Balance.StatType.Food],   
		                                  objsToBlink: blinkTarget(food), 
		                                  criticalValue: alarmHealthValue),
		           new BlinkSliderProcess(slider: stamina,
		                                  stat: stats[Balance.StatType.Stamina],
		                                  objsToBlink: blinkTarget(stamina),
		                                  criticalValue: alarmHealthValue),
		           new BlinkSliderProcess(slider: warmth,
		                                  stat: stats[Balance.StatType.Warmth],
		                                  objsToBlink: blinkTarget(warmth), criticalValue: alarmHealthValue)
		           };
		// Seeded only once; later selections keep the old hero's values until the ChangedCharacter
		// refreshes overwrite them without showing arrows.
		if (statValues.Count == 0)
		{
			statValues.Add(Balance.StatType.Food, stats[Balance.StatType.Food].value);
			statValues.Add(Balance.StatType.Stamina, stats[Balance.StatType.Stamina].value);
			statValues.Add(Balance.StatType.Warmth, stats[Balance.StatType.Warmth].value);
		}

		SetHeroButton(character);

		// Starting at a full period makes the next UpdateTime exceed it and refresh at once.
		currentPeriodTime        = arrowsRefreshPeriod;
		ChangedCharacter         = true;

		// With ChangedCharacter set, the UpdateArrows call inside shows no arrows and stores the
		// new hero's values as the baseline.
		InitArrows();
	}

	protected override void Update()
	{
	    UpdateSnow();

	    // Snow is handled before this check; everything below needs a selected hero.
	    if (CurrentCharacter == null)
		    return;

		base.Update();
		bool updateEffects = effectContainer.FillEffects(CurrentCharacter.Entity);
		bool updateMadness = madnessContainer.FillEffects(CurrentCharacter.Entity);
		// If either container returns true, the base blinking coroutine starts, and it is stored
		// in characterBlinking, which Ctor checks on the next switch.
		if (updateEffects || updateMadness)
		{
			characterBlinking = StartCoroutine(CharacterIconBlinking(true));
		}
	}

	public void UpdateTime(double dt)
	{
		if (processes == null)
		{
			return;
		}

		// Time accumulates across calls, and a period's worth is subtracted after each arrow
		// refresh so the remainder carries over; with period 3, a total of 3.2 triggers a refresh
		// and leaves 0.2.
		currentPeriodTime += dt;

		if (currentPeriodTime > arrowsRefreshPeriod)
		{
			// ReSharper disable once ForCanBeConvertedToForeach
			for (int i = 0; i < processes.Length; i++)
			{
				processes[i].Update();
			}
		}

		if (playingRawAnimator != null && !playingRawAnimator.Play)
		{
			playingRawAnimator.Play = true;
		}

		bool isSameHeroAsLastFrame = (heroOnLastFrame == CurrentCharacter);
		// A hero change also refreshes the arrows immediately, even if the period has not elapsed.
		if ((currentPeriodTime > arrowsRefreshPeriod) || !isSameHeroAsLastFrame)
		{
			UpdateArrows();
			currentPeriodTime -= arrowsRefreshPeriod;
			ChangedCharacter = false;
		}

		heroOnLastFrame = CurrentCharacter;
	}

    private void UpdateSnow()
    {
        if (CurrentCharacter == null || CurrentCharacter.Entity == null)
            return;

        // The indoor flag is not updated while the game panel is paused, so the animator keeps its
        // last state.
        if (snowParticles != null && GamePanel.ActivePause == false)
            snowParticles.SetBool("indoor", CurrentCharacter != null && CurrentCharacter.Entity != null && CurrentCharacter.Entity.CurrentRoom != null);

        // Outdoors and outside the alien ship zone, the storm sound and snow overlay run; anywhere
        // else both fade out.
        if (CurrentCharacter.Entity.CurrentRoom == null && R.game.world.isCurrentZoneAlienShip == false)
        {
            PlayStreetSnowStorm();
            AppearSnow();
        }
        else
        {
            StopStreetSnowStorm();
            DisapearSnow();
        }
    }

    private void PlayStreetSnowStorm()
    {
        // A non-null source means the looping storm is already playing, so it starts only once per
        // outdoor stretch.
        if (source != null)
            return;

        Balance.GameSettings.SoundSettings soundSettings = B.gameSettings.soundSettings;
        source = SoundManager.Instance.PlaySoundWithFade(soundSettings.StreetSnowStorm, soundSettings.SnowStormFadeDuration, true);
    }

    private void StopStreetSnowStorm()
    {
        if (source == null)
            return;

        // Dropping the reference lets the next outdoor stretch start a fresh looping source.
        SoundManager.Instance.StopWithFade(source, B.gameSettings.soundSettings.SnowStormFadeDuration);
        source = null;
    }

    private void AppearSnow()
    {
        if (snowAppered) return;

        // Stopping the half-finished opposite coroutine keeps its later null assignment from
        // clearing the new one.
        if (snowCoroutine != null)
            StopCoroutine(snowCoroutine);

        snowCoroutine = StartCoroutine(AppearSnowCoroutine());

        snowAppered = true;
    }

    private void DisapearSnow()
    {
        if (snowAppered == false) return;

        if (snowCoroutine != null)
            StopCoroutine(snowCoroutine);

        snowCoroutine = StartCoroutine(DisapearSnowCoroutine());

        snowAppered = false;
    }

    private IEnumerator AppearSnowCoroutine()
    {
        // The overlay waits snowDelayAppear, then fades to full opacity over snowAppearTime.
        yield return new WaitForSeconds(snowDelayAppear);
        SceneObj<GamePanel>.SceneInstance.snowImage.DOFade(1f, snowAppearTime);
        yield return new WaitForSeconds(snowAppearTime);
        snowCoroutine = null;
    }

    private IEnumerator DisapearSnowCoroutine()
    {
        SceneObj<GamePanel>.SceneInstance.snowImage.DOFade(0f, snowAppearTime);
        yield return new WaitForSeconds(snowAppearTime);
        snowCoroutine = null;
    }

    private void UpdateArrows()
    {
        double newValWarm = CurrentCharacter.Entity.stats[Balance.StatType.Warmth].value;
        double newValStam = CurrentCharacter.Entity.stats[Balance.StatType.Stamina].value;
        double newValFood = CurrentCharacter.Entity.stats[Balance.StatType.Food].value;

        // For each stat, ChangeStatus returns the signed arrow count and may swap the local value
        // back to the old baseline; the count is remembered and then shown.
        int newStateWarm = ChangeStatus(Balance.StatType.Warmth, ref newValWarm, currentArrowsWarmth);
        currentArrowsWarmth = newStateWarm;
        CalcArrows(heatRedArrows, heatGreenArrows, newStateWarm);

        newStateWarm = ChangeStatus(Balance.StatType.Stamina, ref newValStam, currentArrowsStamina);
        currentArrowsStamina = newStateWarm;
        CalcArrows(staminaRedArrows, staminaGreenArrows, newStateWarm);
		
        newStateWarm = ChangeStatus(Balance.StatType.Food, ref newValFood, currentArrowsFood);
        currentArrowsFood = newStateWarm;
        CalcArrows(foodRedArrows, foodGreenArrows, newStateWarm);
		
        // Writing back the possibly reverted values means ignored small reversals keep
        // accumulating against the older baseline until one exceeds the threshold.
        statValues[Balance.StatType.Warmth] = newValWarm;
        statValues[Balance.StatType.Stamina] = newValStam;
        statValues[Balance.StatType.Food] = newValFood;
	}

	private void CalcArrows(List<GameObject> redArrows, List<GameObject> greenArrows, int count)
	{
		// For example, a count of -2 hides all greens and lights two reds, while 0 hides all six
		// arrows.
		if (count > 0)
		{
			UpdateArrowState(redArrows, isActive: false);
			UpdateArrowState(greenArrows, count);

		}
		else if (count < 0)
		{
			UpdateArrowState(redArrows, Math.Abs(count));
			UpdateArrowState(greenArrows, isActive: false);
		}
		else
		{
			UpdateArrowState(redArrows, isActive: false);
			UpdateArrowState(greenArrows, isActive: false);
		}
	}

	private void UpdateArrowState(List<GameObject> arrows, bool isActive)
	{
		foreach (var arrow in arrows) arrow.gameObject.SetActive(isActive);
	}

	private void UpdateArrowState(List<GameObject> arrows, int count)
	{
		// Lights the first count arrows in list order, so a count of 2 with three arrows gives on,
		// on, off.
		int i = 0;
		foreach (var arrow in arrows)
		{
			arrow.gameObject.SetActive(count > i);
			i++;
		}
	}

	private void InitArrows()
	{
		// Old arrows are destroyed before new ones are created, so each group ends up with exactly
		// three red and three green arrows.
		ArrowsWarmth.transform.DestroyAllChildren(immediate: false);
		ArrowsStamina.transform.DestroyAllChildren(immediate: false);
		ArrowsFood.transform.DestroyAllChildren(immediate: false);
		heatRedArrows    = InstantiateArrows(parent: ArrowsWarmth,  count: 3, isIncrease: false);
		staminaRedArrows = InstantiateArrows(parent: ArrowsStamina, count: 3, isIncrease: false);
		foodRedArrows    = InstantiateArrows(parent: ArrowsFood,    count: 3, isIncrease: false);
		
		heatGreenArrows    = InstantiateArrows(parent: ArrowsWarmth,  count: 3, isIncrease: true);
		staminaGreenArrows = InstantiateArrows(parent: ArrowsStamina, count: 3, isIncrease: true);
		foodGreenArrows    = InstantiateArrows(parent: ArrowsFood,    count: 3, isIncrease: true);
		UpdateArrows();
	}

	private List<GameObject> InstantiateArrows(GameObject parent, int count, bool isIncrease)
	{
		GameObject arrowGameObject;
		List<GameObject> arrows = new List<GameObject>();
		if (isIncrease)
		{
			arrowGameObject = ArrowGreen;
		}
		else
		{
			arrowGameObject = ArrowRed;
		}
		// Each new arrow is placed at the origin, parented to its group and hidden until
		// UpdateArrowState shows it.
		for (int i = 0; i < count; i++)
		{
			GameObject newArrow = Instantiate(arrowGameObject);
			newArrow.transform.position = Vector3.zero;
			newArrow.SetParent(parent);
			newArrow.SetActive(false);
			arrows.Add(newArrow);
		}
		return arrows;
	}

	private int ChangeStatus(Balance.StatType statType, ref double returnStateValue, int currentArrows)
	{
		var oldValue    = statValues[statType];
		var newValue    = CurrentCharacter.Entity.stats[statType].value;
		var valueDelta  = newValue - oldValue;
		// No change, or a refresh right after a selection, shows no arrows, and the caller stores
		// the new value unchanged.
		if (oldValue == newValue || ChangedCharacter)
			return 0;
		int state  = 0;
		var valueDeltaAbs = Math.Abs(valueDelta);
		// This parses as (currentArrows < 0) == (0 < valueDelta): it is true when the value rises
		// while red arrows show, or falls while green or no arrows show. Such a reversal below
		// deltaArrowStateValueChanged keeps the current arrows and returns the old baseline.
		if (currentArrows < 0 == 0 < valueDelta && valueDeltaAbs < deltaArrowStateValueChanged)
		{
			returnStateValue = oldValue;
			return currentArrows;
		}
		// The baseline moves only when the change is accepted.
		statValues[statType] = newValue;
		// With the default period of 3, a delta of -1.0 exceeds 0.6 but not 1.5, so it falls into
		// stage 2 and returns -2, lighting two red arrows.
		if ( valueDeltaAbs <= stageTwo * arrowsRefreshPeriod )
		{
			state = 1;
		} 
		else if (valueDeltaAbs > stageTwo * arrowsRefreshPeriod && valueDeltaAbs <= stageThree * arrowsRefreshPeriod)
		{
			state = 2;
		}
		else if (valueDeltaAbs > stageThree * arrowsRefreshPeriod )
		{
			state = 3;
		}
		// The stage gives the arrow count, and the sign of the delta picks green (positive) or red
		// (negative).
		switch (state)
		{
			case 1:
				return valueDelta > 0 ? 1 : -1;
			case 2:
				return valueDelta > 0 ? 2 : -2;
			case 3:
				return valueDelta > 0 ? 3 : -3;
		}
		return 0;
	}
}
