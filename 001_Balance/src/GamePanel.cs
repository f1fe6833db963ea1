/*
 * Central UI controller for the game scene, reached through the static SceneInstance. It owns the
 * modal windows (inventory, tools, map, bio, lore, exchange and in-game menu). Their opening and
 * closing runs through CurrentWindow and ShowControlModal, which keeps the scheduler pause, the
 * audio snapshots and the dialog-opened conditions in step, and keeps tooltips attached to
 * whichever window is current. It also runs the timed sequences that lock input: the occult murder
 * ritual, the blizzard-covered zone transition with its loading screen and save hook, and a queue
 * of madness announcements shown one after another. Smaller helpers blink and fade UI graphics,
 * build QTE windows and lay out speech tooltips through the nested DialogManager.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Debug = UnityEngine.Debug;

/// <summary>
/// 
/// Handle all opened windows and interface state (dialogs, coroutines, tooltips etc.)  
/// 
/// Open any window of character - show pause, tasks lag and grayscale.  
/// Blizzard/zone change.  
/// Dialog system.  
/// Madness appearance interface.  
/// 
/// </summary>
public class GamePanel : SceneObj<GamePanel>
{
	/// <summary>
	/// Prefab for blizzard during game end and boss appearance.
	/// </summary>
	[SerializeField]
	GameObject ZoneTransitionBlizzard;
	/// <summary>
	/// Delays show of game end dialog.
	/// </summary>
	[SerializeField]
	float gameOverDelay = 2f;
	/// <summary>
	/// OpenCloseLog moves its RectTransform to one of two anchor positions on the log panel.
	/// </summary>
	[SerializeField]
	TargetTaskUI targetTask;
	/// <summary>
	/// Prefab instantiated by ConnectCirclesByLine.
	/// </summary>
	[SerializeField]
	LineToParent linePrefab;
	/// <summary>
	/// Character icon drum; ShowDialog uses the icon order to pick a dialog lane, and
	/// BlinkHeroRedBack searches its icons.
	/// </summary>
	[SerializeField]
	DrumOfCharactersUINew drum;
	/// <summary>
	/// Log panel, toggled by OpenCloseLog and hidden in Start.
	/// </summary>
	[SerializeField]
	IGameLog gameLogOpened;
	/// <summary>
	/// Snow overlay, hidden while active pause is on and shown again when it is lifted.
	/// </summary>
	[SerializeField]
	GameObject snowCanvas;
	/// <summary>
	/// Time from occult ritual start that play will remain to listen for start ritual sound, if unpauses game.
	/// </summary>
	[SerializeField]
	float playRemainTime = 0.5f;
	/// <summary>
	/// Prefab for madness appearance presentation.
	/// </summary>
	[SerializeField]
	MadnessIconBigUI madnessAppearance;
	/// <summary>
	/// Madnesses, need to show for players.
	/// </summary>
	Queue<KeyValuePair<Madness, CharacterEntity>> madnessesToShow = new Queue<KeyValuePair<Madness, CharacterEntity>>();
	/// <summary>
	/// Prefab for show game over dialog.
	/// </summary>
	[SerializeField]
	GameOverUI gamesOverUI;
	[SerializeField]
	Button inventoryButton;
	[SerializeField]
	Button toolWindowButton;
	/// <summary>
	/// Toggled by ShowDevPanel.
	/// </summary>
	[SerializeField]
	GameObject devPanel;
	[SerializeField]
	GameObject minimapPanel;
	[SerializeField]
	public Image frostImage, AnomalyWarningImage;
	/// <summary>
	/// How long will stay white screen after blizzard.
	/// </summary>
	[SerializeField]
	float waitSnowTime = 2f;
	/// <summary>
	/// White screen fade presentation time.
	/// </summary>
	[SerializeField]
	float whiteScreenFadeTime = 1f;
	/// <summary>
	/// Loading screen fade time.
	/// </summary>
	[SerializeField]
	float loadingScreenFadeTime = 1f;
	[SerializeField]
	public Image snowImage;
	/// <summary>
	/// Mixer snapshot applied at once in Start.
	/// </summary>
	[SerializeField]
	public AudioMixerSnapshot startShapshot;
	/// <summary>
	/// These window instances are filled by the Instantiate methods below and compared against
	/// CurrentWindow to raise the matching dialog-opened condition.
	/// </summary>
	[HideInInspector]
	public CommonInventory inventoryWindow;
	[HideInInspector]
	public ToolsWindow toolsWindow;
	[HideInInspector]
	public MapWindow mapWindow;
	[HideInInspector]
	public BioWindow bioWindow;
	[HideInInspector]
	public ControlModal loreWindow;
	/// <summary>
	/// While true, the CurrentWindow setter raises no dialog-opened events;
	/// ShowToolsWindowCoroutine sets it around EnableToolsWindow when asked to.
	/// </summary>
	public bool avoidDialogEvents;
	/// <summary>
	/// Assigning this switches the current modal. While the interface is locked, it only closes the
	/// managed windows. Opening the first window stores the active-pause flag in oldActivePause and
	/// clears it, and closing back to null restores it. It then raises close and open conditions
	/// for the managed windows and calls ActivateWindow, so every other managed window is closed.
	/// </summary>
	public ControlModal CurrentWindow
	{
		get
		{
			return currentWindow;
		}
		set
		{
			if (locked)
			{
				ActivateWindow(null);
				return;
			}
			// This must run while currentWindow is still null, because the ActivePause setter
			// ignores changes whenever a window is current.
			if (value != null && currentWindow == null)
			{
				oldActivePause = ActivePause;
				ActivePause = false;
			}
			if (currentWindow != value && !avoidDialogEvents)
			{
				if (currentWindow != null)
				{
					if (currentWindow == inventoryWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Inventory, false);
					if (currentWindow == mapWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Map, false);
					if (currentWindow == toolsWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Tools, false);
					if (currentWindow == bioWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Bio, false);
					if (currentWindow == loreWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Lore, false);
				}
				if (value != null)
				{
					if (value == inventoryWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Inventory, true);
					if (value == mapWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Map, true);
					if (value == toolsWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Tools, true);
					if (value == bioWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Bio, true);
					if (value == loreWindow) DialogEvent(Balance.DialogOpenedCondition.DialogType.Lore, true);
				}
			}
			if (currentWindow != null)
			{
				LogModule<LogModuleConfigs.Global>.i("{0}({1}) closed", currentWindow.GetType().Name,
				currentWindow.gameObject.name);
			}

			// This is assigned before the restore below for the same reason: ActivePause only
			// accepts the old value once currentWindow is null.
			currentWindow = value;

			if (currentWindow != null)
			{
				LogModule<LogModuleConfigs.Global>.i("{0}({1}) opened", currentWindow.GetType().Name,
				currentWindow.gameObject.name);
			}
			else if (oldActivePause != ActivePause)
			{
				ActivePause = oldActivePause;
			}

			ActivateWindow(CurrentWindow);
		}
	}

	/// <summary>
	/// Toggle for the player's pause; like any set of ActivePause, it is ignored during a zone
	/// transition or while a window is open.
	/// </summary>
	public void SwitchActivePause()
	{
		ActivePause = !ActivePause;
	}

	/// <summary>
	/// Static, so it survives scene loads; Start and OnDestroy reset it.
	/// </summary>
	static bool activePause;
	/// <summary>
	/// Player-controlled pause. A change stops or resumes the scheduler through Pause, turns on the
	/// camera Grayscale effect, shows the pause label and hides the snow canvas; releasing it does
	/// the reverse. Setting the same value does nothing.
	/// </summary>
	public static bool ActivePause
	{
		get
		{
			return activePause;
		}
		set
		{
			if (SceneInstance.NextZoneTransition || SceneInstance.currentWindow != null)
				return;
			if (activePause != value)
			{
				SceneInstance.Pause(value);
				Camera.main.GetComponent<Grayscale>().enabled = value;
				SceneInstance.activePauseLabel.SetActive(value);
				SceneInstance.snowCanvas.SetActive(!value);
				activePause = value;
			}
		}
	}
	/// <summary>
	/// True when the scheduler is stopped for some reason other than the player's active pause,
	/// such as a window opened through ShowControlModal.
	/// </summary>
	public static bool IsGamePaused
	{
		get
		{
			return ActivePause == false && R.game.scheduler.IsStopped();
		}
	}

	/// <summary>
	/// Active-pause state saved when the first window opens and restored when the window is
	/// cleared.
	/// </summary>
	static bool oldActivePause = false;
	/// <summary>
	/// Closes a managed window only when it is shown, using its own back-button handling, and
	/// records the close condition.
	/// </summary>
	void CloseWindow(ControlModal window, Balance.DialogOpenedCondition.DialogType d)
	{
		if (window != null && window.gameObject.activeInHierarchy)
		{
			window.OnBackButton();
			DialogEvent(d, false);
		}
	}

	/// <summary>
	/// Maps the open flag to the Open or Close condition and stores it for the given dialog type.
	/// </summary>
	void DialogEvent(Balance.DialogOpenedCondition.DialogType d, bool open)
	{
		Balance.DialogOpenedCondition.DialogType t = d;
		Balance.DialogOpenedCondition.Condition c = open ? Balance.DialogOpenedCondition.Condition.Open : Balance.DialogOpenedCondition.Condition.Close;
		Balance.DialogOpenedCondition.SetDialogOpened(t, c);
	}

	/// <summary>
	/// Closes each managed window other than the one passed; with no current window, every shown
	/// managed window is closed. For example, opening the map closes inventory, tools, bio and lore
	/// if they are visible.
	/// </summary>
	void ActivateWindow(ControlModal window)
	{
		if (currentWindow == null || window != inventoryWindow)
		{
			CloseWindow(inventoryWindow, Balance.DialogOpenedCondition.DialogType.Inventory);
		}
		if (currentWindow == null || window != mapWindow)
		{
			CloseWindow(mapWindow, Balance.DialogOpenedCondition.DialogType.Map);
		}
		if (currentWindow == null || window != toolsWindow)
		{
			CloseWindow(toolsWindow, Balance.DialogOpenedCondition.DialogType.Tools);
		}
		if (currentWindow == null || window != bioWindow)
		{
			CloseWindow(bioWindow, Balance.DialogOpenedCondition.DialogType.Bio);
		}
		if (currentWindow == null || window != loreWindow)
		{
			CloseWindow(loreWindow, Balance.DialogOpenedCondition.DialogType.Lore);
		}
	}

	/// <summary>
	/// Inventory button in HUD.
	/// </summary>
	public Button InventoryButton
	{
		get
		{
			return inventoryButton;
		}
	}
	/// <summary>
	/// Tool button in HUD.
	/// </summary>
	public Button ToolWindowButton
	{
		get
		{
			return toolWindowButton;
		}
	}
	/// <summary>
	/// Is continue the ritual blizzard in storage room.
	/// </summary>
	public bool NextZoneTransition
	{
		get
		{
			// The ritual counts too, so the flag stays true from the ritual start until the zone
			// routine it launches ends; occultMurderInProgress is cleared only after nextZoneCoro
			// has been started.
			return nextZoneCoro != null || occultMurderInProgress;
		}
	}
	/// <summary>
	/// Drum of character icons.
	/// </summary>
	public DrumOfCharactersUINew Drum
	{
		get
		{
			return drum;
		}
	}
	#region lockInterface
	public bool InGameMenuActive
	{
		get
		{
			return inGameMenu != null && inGameMenu.gameObject.activeSelf;
		}
	}
	/// <summary>
	/// Key input is blocked by the manual lock, and also while the in-game menu is shown, a madness
	/// announcement plays or a zone transition runs. The setter only changes the manual part.
	/// </summary>
	public bool LockedKeys
	{
		get
		{
			return locked || InGameMenuActive || madnessCoro != null || nextZoneCoro != null;
		}
		set
		{
			locked = value;
		}
	}
	/// <summary>
	/// Click blocking uses a transparent, fully stretched Image child named LockBackGamePanel.
	/// Setting true creates it once, setting false destroys it, and repeated sets are ignored.
	/// </summary>
	public bool LockedClick
	{
		get
		{
			return lockedClick != null;
		}
		set
		{
			if (lockedClick == null && value != false)
			{
				lockedClick = new GameObject("LockBackGamePanel", typeof(RectTransform));
				lockedClick.AddComponent<Image>().color = Vector4.zero;
				lockedClick.SetParent(transform);
				lockedClick.transform.localPosition = Vector3.zero;
				lockedClick.transform.localEulerAngles = Vector3.zero;
				lockedClick.transform.localScale = Vector3.one;
				RectTransform rt = (RectTransform)lockedClick.transform;
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;
				rt.pivot = Vector2.one / 2;
			}
			else if (lockedClick != null && value == false)
			{
				Destroy(lockedClick);
				lockedClick = null;
			}
		}
	}
	#endregion
	/// <summary>
	/// Creates a line from the prefab, parented under from, that targets to. radiusTo becomes the
	/// line's radius and radiusFrom its selfRadius. The caller owns the returned object.
	/// </summary>
	public GameObject ConnectCirclesByLine(RectTransform from, RectTransform to, float radiusFrom = 0, float radiusTo = 0)
	{
		LineToParent lineScript = Instantiate<LineToParent>(linePrefab);
		lineScript.SetParent(from);
		lineScript.target = to;
		lineScript.radius = radiusTo;
		lineScript.selfRadius = radiusFrom;
		return lineScript.gameObject;
	}
	/// <summary>
	/// True selects the normal mixer snapshot and unmutes music. False restores the music mute from
	/// oldMuteMusic and returns to oldSnapshot, or to the normal snapshot when none was stored.
	/// Pause passes the scheduler's stopped state; the zone transitions pass true.
	/// </summary>
	public void activatePauseSnapshot(bool value)
	{
		if (value)
		{
			SceneInstance.normalSnapshot.TransitionTo(0.0f);
			SingletonComponent<MusicManager>.Instance.Mute = false;
		}
		else
		{
			SingletonComponent<MusicManager>.Instance.Mute = SceneInstance.oldMuteMusic;
			if (SceneInstance.oldSnapshot != null)
				SceneInstance.oldSnapshot.TransitionTo(0.0f);
			else
				SceneInstance.normalSnapshot.TransitionTo(0.0f);
		}
	}
	/// <summary>
	/// Muting needs both muteSnapshot and normalSnapshot assigned. Otherwise, or when unmuting, the
	/// normal snapshot is used over transitionTime seconds.
	/// </summary>
	public void MuteGameSounds(bool isMute, float transitionTime = 0f)
	{
		if (B.worldGeneration.Editor.logMuteSounds)
			LogModule<LogModuleConfigs.Global>.i("Mute all sounds {0}.", isMute);

		if (isMute && muteSnapshot != null && normalSnapshot != null)
			muteSnapshot.TransitionTo(transitionTime);
		else
			normalSnapshot.TransitionTo(transitionTime);
	}
	public void RestartGame()
	{
		R.game.Restart();
	}
	/// <summary>
	/// Skipped in the alien ship zone. Otherwise it hides every direct child of the panel and shows
	/// the game-over prefab after gameOverDelay seconds. Invoke finds DoShowGameOver by its name
	/// string, so renaming that method stops the dialog.
	/// </summary>
	public void ShowEndingDialog()
	{
		if (R.game.world.isCurrentZoneAlienShip) return;
		LogModule<LogModuleConfigs.Global>.i("GAME OVER");
		foreach (RectTransform transform in transform)
			transform.SetActive(false);
		Invoke("DoShowGameOver", gameOverDelay);
	}
	/// <summary>
	/// Hides all child UI the same way as ShowEndingDialog, without the game-over dialog; in the
	/// alien ship zone it also disables the StartChildrenSounds object if one exists.
	/// </summary>
	public void HideUiInterface()
	{
		if (R.game.world.isCurrentZoneAlienShip)
		{
			StartChildrenSounds children = FindObjectOfType<StartChildrenSounds>();
			if (children != null)
				children.SetActive(false);
		}
		LogModule<LogModuleConfigs.Global>.i("GAME OVER");
		foreach (RectTransform transform in transform)
			transform.SetActive(false);
	}
	private void DoShowGameOver()
	{
		Instantiate(gamesOverUI);
	}
	#region CommonActions

	/// <summary>
	/// 
	/// Control modal created button action
	/// 
	/// </summary>
	public void ShowInGameMenuClick()
	{
		ShowInGameMenu();
	}
	public bool IsInGameMenuShown()
	{
		return inGameMenu != null && inGameMenu.gameObject.activeSelf;
	}
	/// <summary>
	/// Plays whatever sounds holds after an unscaled delay, so it still fires while time is paused;
	/// ShowInGameMenu sets the field just before starting this.
	/// </summary>
	IEnumerator WindowAppearSound(float time)
	{
		yield return new WaitForSecondsUnscaled(time);
		if (sounds != null && sounds.clips.Count > 0)
			SoundManager.Instance.PlaySound(sounds);
	}
	/// <summary>
	/// Toggles the in-game menu. The first call creates it through ShowControlModal, and later
	/// calls flip its visibility. The menu sound waits for the duration PlaySound returns for the
	/// click sound.
	/// </summary>
	public void ShowInGameMenu()
	{
		sounds = null;
		// music: button click
		float time = SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		bool isShow = true;
		if (inGameMenu == null)
		{
			ShowControlModal(ref inGameMenu, B.res.windows.InGameMenu.asset);
		}
		else
		{
			isShow = inGameMenu.gameObject.activeSelf == false;
		}
		sounds = isShow ? B.gameSettings.soundSettings.inGameMenuAppears : B.gameSettings.soundSettings.inGameMenuClose;
		StartCoroutine(WindowAppearSound(time));
		// If the menu refuses the change, tooltips and canvas order are left as they are.
		if (((InGameMenuUI)inGameMenu).EnableWindow(isShow) == false)
			return;
		if (isShow)
		{
			// Opening the menu destroys every tracked tooltip.
			activeTooltips.ForEach(
                tooltip =>
                {
                    if (tooltip != null)
                    {
                        Destroy(tooltip);
                    }
                }
            );
            var cm = SceneInstance.CurrentWindow;
			if (cm != null)
			{
				var current = cm.gameObject.GetComponentInChildren<Canvas>();
				var menu = inGameMenu.gameObject.GetComponentInChildren<Canvas>();
				// Keeps the menu drawn above the current window: a window canvas at order 10 puts
				// the menu at 15.
				menu.sortingOrder = current.sortingOrder + 5;
			}
		}
	}
	/// <summary>
	/// Sound set handed from ShowInGameMenu to WindowAppearSound.
	/// </summary>
	SoundConfig sounds = null;
	public GameObject activePauseLabel = null;
	/// <summary>
	/// Snapshots used by MuteGameSounds and activatePauseSnapshot; oldSnapshot and oldMuteMusic are
	/// the values restored when leaving the pause snapshot.
	/// </summary>
	public AudioMixerSnapshot muteSnapshot = null;
	public AudioMixerSnapshot normalSnapshot = null;
	[HideInInspector]
	public AudioMixerSnapshot oldSnapshot = null;
	[HideInInspector]
	public bool oldMuteMusic = false;
	/// <summary>
	/// Opening is refused while any hero with no active task still has an item task keyed to
	/// itself; closing is always allowed. Only one toggle coroutine runs at a time, and none starts
	/// while the bio window is shown.
	/// </summary>
	public void ShowInventory()
	{
		if (!inventoryWindow.gameObject.activeInHierarchy)
		{
			if (R.game.world.squad.Heroes.Any(
				hero =>
				hero.ActiveTask == null && hero.Items.ItemTasks.ContainsKey(hero)
					))
				return;
		}
		// to avod two events
		if (showInventoryCoroutine == null && !bioWindow.gameObject.activeInHierarchy)
			showInventoryCoroutine = StartCoroutine(ShowInventoryCoroutine());
	}

	/// <summary>
	/// Waits for the click sound on unscaled time, then toggles by the window's state at that
	/// moment and clears the guard so the next request can start.
	/// </summary>
	IEnumerator ShowInventoryCoroutine()
	{
		var time = SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		yield return new WaitForSecondsUnscaled(time);
		var show = !inventoryWindow.gameObject.activeSelf;
		var ss = B.gameSettings.soundSettings;
		SoundManager.Instance.PlaySound(show ? ss.inventoryAppearsSound : ss.inventoryCloseSound);
		inventoryWindow.EnableInventory(show);
		showInventoryCoroutine = null;
	}

	#region public commonInventory
	/// <summary>
	/// The local null reference makes ShowControlModal always create a new window, which is hidden
	/// at once; the other Instantiate methods follow the same pattern.
	/// </summary>
	public CommonInventory InstantiateInventory()
	{
		ControlModal window = null;
        ShowControlModal(ref window, B.res.windows.InventoryPrefab.asset);
		inventoryWindow = (CommonInventory)window;
		inventoryWindow.EnableInventory(false);
		return inventoryWindow;
	}
	#endregion
	#region public toolsWindow
	/// <summary>
	/// Toggles the tools window for the character currently under control.
	/// </summary>
	public void ShowToolsWindow()
	{
		ShowToolsWindow(toolsWindow.gameObject.activeSelf == false, null, InputController.CurrentCharacter.Entity);
	}

	/// <summary>
	/// Ignored while a toggle is still running, or when asked to show and the current window is
	/// already a ToolsWindow.
	/// </summary>
	public void ShowToolsWindow(bool show, ITaskHolder taskHolder, CharacterEntity character, bool withSound = true, bool avoidEvents = false)
	{
		if (showToolsWindowCoroutine != null || CurrentWindow is ToolsWindow && show)
		{
			return;
		}
		showToolsWindowCoroutine = StartCoroutine(ShowToolsWindowCoroutine(show, taskHolder, character, withSound, avoidEvents));
	}

	/// <summary>
	/// Without sound, the change still waits one frame, so it never happens inside the caller's
	/// frame.
	/// </summary>
	private IEnumerator ShowToolsWindowCoroutine(bool show, ITaskHolder taskHolder, CharacterEntity character, 
		bool withSound, bool avoidEvents)
	{
		if (withSound)
		{
            //music: button click
            var time = SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
			yield return new WaitForSecondsUnscaled(time);
			var ss = B.gameSettings.soundSettings;
			SoundManager.Instance.PlaySound(show ? ss.toolsWindowAppears : ss.toolsWindowClose);
		}
		else
			yield return null;
		// avoidDialogEvents is restored right after the call, so only events raised inside
		// EnableToolsWindow are skipped.
		if (avoidEvents)
			avoidDialogEvents = true;
		toolsWindow.EnableToolsWindow(show, taskHolder, character);
		if (avoidEvents)
			avoidDialogEvents = false;
		showToolsWindowCoroutine = null;
	}

	public void InstantiateToolsWindow()
	{
		ControlModal window = null;
        ShowControlModal(ref window, B.res.windows.ToolsWindowPrefab.asset);
		toolsWindow = (ToolsWindow)window;
		toolsWindow.EnableToolsWindow(true, null, null);
	}
	#endregion
	#region public exchange
	/// <summary>
	/// Passing currentWindow by ref assigns the field directly, bypassing the CurrentWindow
	/// setter's pause and dialog bookkeeping. If the current window has the exchange prefab's type,
	/// ShowControlModal closes it and leaves null; the call then acts as a toggle and Ctor is
	/// skipped.
	/// </summary>
	public void ShowExchange(ItemsPoolComponent firstHero, ItemsPoolComponent secondHero)
	{
        ShowControlModal(ref currentWindow, B.res.windows.ExchangePrefab.asset);
		if (CurrentWindow != null)
		{
			((ExchangeUI)CurrentWindow).Ctor(firstHero, secondHero);
		}
	}
	#endregion
	#region public mapWindow
	public void InstantiateMapWindow()
	{
		ControlModal window = null;
        ShowControlModal(ref window, B.res.windows.MapPrefab.asset);
		mapWindow = (MapWindow)window;
        mapWindow.EnableMapWindow(false);
	}

	/// <summary>
	/// Waits for the click sound before playing the map sound and changing visibility.
	/// </summary>
	private IEnumerator ShowMapWindowsCoroutine(bool show)
	{
		var time = SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		yield return new WaitForSecondsUnscaled(time);

		var ss = B.gameSettings.soundSettings;
		SoundManager.Instance.PlaySound(show ? ss.mapAppears : ss.mapClose);
		mapWindow.EnableMapWindow(show);
	}

	/// <summary>
	/// A second call while the previous toggle is waiting cancels it and starts a new one; the
	/// direction comes from the map's visibility at call time.
	/// </summary>
	public void ShowMap()
	{
		if (showMapWindowCoroutine != null)
			StopCoroutine(showMapWindowCoroutine);
		showMapWindowCoroutine = StartCoroutine(ShowMapWindowsCoroutine(mapWindow.gameObject.activeSelf == false));
	}
	#endregion
	#region public bioWindow
	public void InstantiateBioWindow()
	{
		ControlModal window = null;
        ShowControlModal(ref window, B.res.windows.BioWindowPrefab.asset);
		bioWindow = (BioWindow)window;
		bioWindow.EnableBioWindow(false, null);
	}

	/// <summary>
	/// Game sounds are muted for the switch, with one frame for the mute snapshot to take hold.
	/// Showing bio hides the inventory. Closing bio hides it first, waits until no idle hero has an
	/// item task keyed to itself, and then shows the inventory again.
	/// </summary>
	IEnumerator ShowBioWindowCoroutine(bool show, Balance.CharacterDescription character = null)
	{
        var ss = B.gameSettings.soundSettings;
        yield return new WaitForSecondsUnscaled(SoundManager.Instance.PlaySound
            ((show) ? ss.bioAppears : ss.bioClose));
		MuteGameSounds(true);
		yield return null; // need to turn on mute
		if (show)
		{
			inventoryWindow.EnableInventory(!show);
			bioWindow.EnableBioWindow(show, character);
		}
		else
		{
			bioWindow.EnableBioWindow(show, character);
			if (R.game.world.squad.Heroes.Any(
				hero => 
				hero.ActiveTask == null && hero.Items.ItemTasks.ContainsKey(hero)
				))
				yield return new WaitUntil(
					() =>
					{
						return !R.game.world.squad.Heroes.Any(
							hero =>
							hero.ActiveTask == null && hero.Items.ItemTasks.ContainsKey(hero));
					});
			inventoryWindow.EnableInventory(!show);
		}
		MuteGameSounds(false);
		showBioWindowCoroutine = null;
	}

	/// <summary>
	/// The guard drops calls while a switch is running, so a quick double click raises one switch.
	/// </summary>
	public void ShowBioWindow(Balance.CharacterDescription character = null)
	{
		// to avod two events
		if (showBioWindowCoroutine == null)
			showBioWindowCoroutine = StartCoroutine(ShowBioWindowCoroutine(bioWindow.gameObject.activeSelf == false, 
				character));
	}
	#endregion
	#region public graphic
	/// <summary>
	/// Shows an extra overlay prefab, or, given null, just closes the current one. Nothing happens
	/// while a window is current. Closing resumes the scheduler; opening pauses it unless the
	/// tutorial is selected.
	/// </summary>
	public ControlModal ShowGraphic(ControlModal prefab = null)
	{
		if (CurrentWindow != null)
			return null;
		if (additionalGraphic != null)
		{
			additionalGraphic.Close();
			Pause(false);
		}
		if (prefab != null)
		{
			additionalGraphic = Instantiate(prefab);
			if (!MainMenuScene.TutorialSelected)
				Pause(true);
		}
		return additionalGraphic;
	}
	#endregion
	/// <summary>
	/// Manual lock set through LockedKeys; while set, CurrentWindow assignments only close windows.
	/// </summary>
	bool locked = false;
	ControlModal inGameMenu = null;
	ControlModal currentWindow = null;
	ControlModal additionalGraphic = null;
	public void ShowDevPanel()
	{
		devPanel.SetActive(!devPanel.activeSelf);
	}
	#endregion
	/// <summary>
	/// These coroutine handles double as state flags: non-null means the sequence is running.
	/// LockedKeys, NextZoneTransition and the show methods read them.
	/// </summary>
	Coroutine madnessCoro = null;
	Coroutine useItemCoro = null;
	Coroutine nextZoneCoro = null;
	Coroutine occultMurderCoro = null;
	bool occultMurderInProgress = false;
	Coroutine showToolsWindowCoroutine;
	Coroutine showInventoryCoroutine;
	Coroutine showMapWindowCoroutine;
	Coroutine showBioWindowCoroutine;
	/// <summary>
	/// Handler hooked to R.game.OnBeforeSaveGame during a zone transition; see SetNextZone.
	/// </summary>
	Action saveDuringNextZone;
	Blizzard nextZoneBlizzard;
	/// <summary>
	/// Tooltips registered through SetTooltipParent; ShowControlModal prunes destroyed entries.
	/// </summary>
	List<GameObject> activeTooltips = new List<GameObject>();

	/// <summary>
	/// Lets the scheduler run while the squad carries out item tasks, then pauses again if a window
	/// is still open, except in the tutorial.
	/// </summary>
	private IEnumerator WaitForUseItem()
	{
		Pause(false);
		yield return new WaitWhile(() => R.game.world.squad.Items.ItemTasks.Any());
		if (CurrentWindow != null && !MainMenuScene.TutorialSelected)
			Pause(true);
		useItemCoro = null;
	}
	/// <summary>
	/// index picks a dialog lane from the hero's drum position by integer division. With four
	/// icons, positions 0 to 2 give lane 0 and position 3 gives lane 1. A null entity passes -1, so
	/// DialogManager chooses the lane.
	/// </summary>
	public void ShowDialog(CharacterEntity entity, Balance.CharacterDescription description, string text, float time = 0f, float deferedTime = 0f)
	{
		int index = entity != null ? (drum.IndexOfIcon(entity.Instance as Hero) + 1) / drum.IconsCount() : -1;
		// music: dialog
		dialogs.ShowDialog(entity, description, text, index, time, deferedTime);
	}
	GameObject lockedClick = null;

	/// <summary>
	/// Starts the ritual sequence; while its handle is set, MadnessAppear ignores new madnesses.
	/// </summary>
	public void OccultMurder(ITaskHolder holder, ITaskHolder zoneBlocker, CharacterEntity murderer, CharacterEntity victim, bool finalZone)
	{
		occultMurderCoro = StartCoroutine(MurderRoutine(holder, zoneBlocker, murderer, victim, finalZone));
	}
	[SerializeField]
	public GameObject tutorialParent;
	[SerializeField]
	public GameObject navigationObject;
	[SerializeField]
	public Transform locatorsParent;
	/// <summary>
	/// Full-screen snowstorm with a white cover image. Create must finish before WaitForSnow or any
	/// fade of WhtieScreen, since the cover is built there.
	/// </summary>
	class Blizzard
	{
		public GameObject BlizzardInstance { get; private set; }
		public GameObject WhtieScreen { get; private set; }
		public float Duration
		{
			get
			{
				// Storm length, read from the first child particle system; SetNextZoneRoutine uses
				// it to time the loading screen.
				return BlizzardInstance.GetComponentInChildren<ParticleSystem>().duration;
			}
		}
		/// <summary>
		/// After instantiating the storm under the panel's parent, it waits one frame before the
		/// sound and the white cover. The cover starts fully transparent and is stretched over the
		/// panel.
		/// </summary>
		public IEnumerator Create(Transform transform, GameObject prefab)
		{
			BlizzardInstance = Instantiate(prefab);
			BlizzardInstance.SetParent(transform.parent);
			yield return null;
			SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.blizzardSnowStorm);
			WhtieScreen = new GameObject("WhiteScreen", typeof(RectTransform));
			Image whiteScreenImage = WhtieScreen.AddComponent<Image>();
			whiteScreenImage.color = Color.white;
			WhtieScreen.DOFade(0f, 0f);
			WhtieScreen.SetParent(transform);
			RectTransform rt = (RectTransform)WhtieScreen.transform;
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.pivot = Vector2.one / 2;
		}
		/// <summary>
		/// Uses scaled waits, so it follows Time.timeScale: it holds the storm for waitSnowTime,
		/// then fades the cover to opaque.
		/// </summary>
		public IEnumerator WaitForSnow(float waitSnowTime, float whiteScreenFadeTime)
		{
			yield return new WaitForSeconds(waitSnowTime);
			WhtieScreen.DOFade(1f, whiteScreenFadeTime);
			yield return new WaitForSeconds(whiteScreenFadeTime);
		}
		public void Destroy()
		{
			if (BlizzardInstance != null)
				UnityEngine.Object.Destroy(BlizzardInstance);
			if (WhtieScreen != null)
				UnityEngine.Object.Destroy(WhtieScreen);
		}
	}
	/// <summary>
	/// Sequence: lock keys and clicks, cover the screen with snow, set up the altar at the holder
	/// with heroes hidden, reveal the scene, wait for the altar's murder, and remove the victim. It
	/// then hands over to SetFinalZone or SetNextZone without a fair transition. The locks lift
	/// only after that zone routine ends.
	/// </summary>
	IEnumerator MurderRoutine(ITaskHolder holder, ITaskHolder zoneBlocker, CharacterEntity murderer, CharacterEntity victim, bool finalZone)
	{
		occultMurderInProgress = true;
		B.gameSettings.cheats.softGodMode = true;
		LockedKeys = true;
		LockedClick = true;
		Blizzard blizzard = new Blizzard();
		yield return blizzard.Create(transform, ZoneTransitionBlizzard);
		yield return blizzard.WaitForSnow(waitSnowTime, whiteScreenFadeTime);
		// The room is made available before the camera moves to the altar.
		if (holder.room != null)
			holder.room.IsAvailable = true;
		InputController.SetCameraOnWorldPos(holder.InstancePos, false);
		Altar altar = Altar.Ctor(holder, murderer, victim);
		R.game.world.squad.Heroes.ForEach(h => h.Instance.SetVisibleByFade(false, 0f));
		blizzard.WhtieScreen.DOFade(0, whiteScreenFadeTime);
		altar.StartAnimation();
		SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.cultistSound);
		yield return new WaitForEndOfFrame();
		yield return new WaitUntil(() => altar.MurderCompleted);
		victim.HandleAction(new Balance.DisappearHeroAction(0f, false, false));
		yield return null;
		blizzard.Destroy();
		if (finalZone)
			SetFinalZone(zoneBlocker, false);
		else
			SetNextZone(zoneBlocker, false);
		// Cleared after the zone call has set nextZoneCoro, so NextZoneTransition never reads
		// false in between.
		occultMurderInProgress = false;
		yield return new WaitWhile(() => nextZoneCoro != null);
		R.game.world.squad.Heroes.ForEach(h => h.Instance.SetVisibleByFade(true, 0f));
		Destroy(altar.gameObject);
		LockedKeys = false;
		LockedClick = false;
		occultMurderCoro = null;
	}

	#region madness
	/// <summary>
	/// Ignored during the murder ritual. Each call queues one announcement, and a single coroutine
	/// drains the queue; madnessCoro stays set until the queue is empty.
	/// </summary>
	public void MadnessAppear(Madness madness, CharacterEntity hero)
	{
		if (occultMurderCoro == null)
		{
			madnessesToShow.Enqueue(new KeyValuePair<Madness, CharacterEntity>(madness, hero));
			madnessCoro = madnessCoro ?? StartCoroutine(MadnessAppearance());
		}
	}

	/// <summary>
	/// Shows one queued madness and waits until layer 0 of the big animation reaches its end. If
	/// the big character icon then shows that hero and the effect is still on him, it activates the
	/// animator object on the matching small icon.
	/// </summary>
	IEnumerator MadnessAppearance()
	{
		KeyValuePair<Madness, CharacterEntity> madness = madnessesToShow.Dequeue();
		MadnessIconBigUI appearance = Instantiate(madnessAppearance);
		// music: madness infection
		appearance.SetParent(transform);
		appearance.Icon = madness.Key.Icon;
		appearance.Text = madness.Key.Caption;
		appearance.HeroIcon = madness.Value.Description.madnessIcon;
		Animator animator = appearance.GetComponent<Animator>();
		yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
		CharacterIconInterfaceUI characterIcon = GetBigCharacterIcon();
		if (characterIcon.CurrentCharacter == madness.Value.Instance && characterIcon.CurrentCharacter.Entity.Effects.Any(
				effect => effect.effect == madness.Key))
		{
			MadnessIconUI[] icons = characterIcon.MadnessContainer.GetComponentsInChildren<MadnessIconUI>();
			MadnessIconUI icon = icons.Find(i => i.effect == madness.Key);
			if (icon != null)
				icon.GetComponentInChildren<Animator>(true).gameObject.SetActive(true);
		}
		Destroy(appearance.gameObject);
		// Moves to the next item by starting a fresh coroutine rather than looping.
		if (madnessesToShow.Count > 0)
			madnessCoro = StartCoroutine(MadnessAppearance());
		else
			madnessCoro = null;
	}
	#endregion
	#region qteEvents
	/// <summary>
	/// The prefab is chosen by priority: a coin QTE first, then a custom prefab, then the default
	/// window. The QTE name, translated through T(), becomes the message.
	/// </summary>
	public QTEDialogWindow ShowQTE(Character character, Balance.QTE qte,
		IEnumerable<Balance.ICharacterModifyAction> defaultAction)
	{
		string name = qte.name.T();
		QTEDialogWindow window = Instantiate(
			qte.IsCoinQTE ? 
			B.res.prefabs.QTECoinWindow.asset : 
			qte.UseCustomPrefab ? 
			qte.CustomQTEDialogWindow.asset :
			B.res.prefabs.QTEDialogWindow.asset);
		window.SetParent(transform);
		window.Speaker = character;
		window.Message = name;
		DialogTooltip tooltip = null;
		window.Ctor(qte, character, defaultAction, tooltip);
		return window;
	}
	#endregion
	#region events
	/// <summary>
	/// Pause Scheduler when use item, or continue when item use end and pause is flaging by default value.
	/// </summary>
	/// <returns>Coroutine in loop while any task use item.</returns>
	public Coroutine ResumeWhileUseItem()
	{
		// Returns the running coroutine when one exists, so repeated calls share one wait.
		return useItemCoro = useItemCoro ?? StartCoroutine(WaitForUseItem());
	}
	/// <summary>
	/// State of the game interface and pause. If you press "Space" on PC or use window pause scheduler and grayscale camera.
	/// </summary>
	/// <param name="pause">Is game on pause.</param>
	public void Pause(bool pause)
	{
		if (pause)
			R.game.scheduler.Stop();
		else
			R.game.scheduler.Continue();
		// The snapshot follows the scheduler's actual state after the call.
		activatePauseSnapshot(R.game.scheduler.IsStopped());

		AudioSource[] SourceObjects = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		if (R.game.scheduler.IsStopped())
		{
			foreach (AudioSource song in SourceObjects)
			{
				// Only sources with more than playRemainTime left, or any looping source, are
				// paused. With 0.5, a 3 s clip at 2.7 s has 0.3 s left and plays out; at 2 s it is
				// paused.
				if ((song.clip != null && song.isPlaying && (song.clip.length - song.time) > playRemainTime) || song.loop == true)
				{
					song.Pause();
				}
			}
		}
		else
		{
			// Resuming unpauses every source.
			foreach (AudioSource song in SourceObjects)
			{
				song.UnPause();
			}
		}
	}
	#endregion
	/// <summary>
	/// Toggle helper for one modal slot. An existing instance is closed, the scheduler resumed and
	/// tooltips moved back to the panel; if that instance has the prefab's type, the slot is
	/// cleared and nothing opens. Otherwise a new instance is made and tooltips follow
	/// CurrentWindow. The game pauses when no item-use wait runs, the window has an Animator and
	/// the tutorial is off.
	/// </summary>
	private void ShowControlModal(ref ControlModal instance, ControlModal prefab)
	{
		activeTooltips.RemoveAll(tooltip => tooltip == null);
		if (instance != null)
		{
			activeTooltips.ForEach(tooltip => tooltip.SetParent(transform));
			instance.Close();
			Pause(false);
			if (instance.GetType() == prefab.GetType())
			{
				instance = null;
                return;
			}
		}
        instance = Instantiate(prefab);
		activeTooltips.ForEach(tooltip => tooltip.SetParent(CurrentWindow));
		if (useItemCoro == null)
			if (instance.GetComponent<UnityEngine.Animator>() != null && !MainMenuScene.TutorialSelected)
				//music: pause
				Pause(true);
    }
    /// <summary>
    /// Connects tooltips to Gamepanel or window if window opened.
    /// </summary>
    /// <param name="tooltip">Tooltip, that have to be connected to window.</param>
    public void SetTooltipParent(GameObject tooltip)
	{
		activeTooltips.Add(tooltip);
		tooltip.SetParent(CurrentWindow == null ? transform : CurrentWindow.transform);
	}
	/// <summary>
	/// Maps each StartBlinking coroutine to its objects, so StopBlinking can stop it and restore
	/// full opacity.
	/// </summary>
	IDictionary<Coroutine, IEnumerable<GameObject>> blinkingObjects = new Dictionary<Coroutine, IEnumerable<GameObject>>();

	/// <summary>
	/// The sound is chosen from the state before the toggle; the target task panel then moves to
	/// the anchor that matches the new state.
	/// </summary>
	public void OpenCloseLog()
	{
        bool activeForm = gameLogOpened.isActiveAndEnabled;
        var ss = B.gameSettings.soundSettings;
        SoundManager.Instance.PlaySound(activeForm ? ss.logPanelClose : ss.logPanelAppears);
		gameLogOpened.SetActive(!activeForm);
        Vector3 pos = activeForm ? gameLogOpened.GetComponent<ScrolledGameLog>().posIfLogClose.GetComponent<RectTransform>().position :
            gameLogOpened.GetComponent<ScrolledGameLog>().posIfLogOpen.GetComponent<RectTransform>().position;
		targetTask.GetComponent<RectTransform>().position = pos;
    }
	/// <summary>
	/// Null arguments fall back to the UI settings for blink count, step duration and minimum fade.
	/// </summary>
	public Coroutine StartBlinking(IEnumerable<GameObject> objs, int? times = null, float? duration = null, float? minValue = null)
	{
		times = !times.HasValue ? B.gameSettings.visual.UIsettings.BlinkTimes : times.Value;
		duration = !duration.HasValue ? B.gameSettings.visual.UIsettings.BlinkDuration : duration.Value;
		minValue = !minValue.HasValue ? B.gameSettings.visual.UIsettings.BlinkMinFade : minValue.Value;
		Coroutine coro = StartCoroutine(Blink(objs, times.Value, duration.Value, minValue.Value));
		blinkingObjects.Add(coro, objs);
		return coro;
	}
	public void StopBlinking(Coroutine coroutine)
	{
		IEnumerable<GameObject> objs;
		if (blinkingObjects.TryGetValue(coroutine, out objs))
		{
			StopCoroutine(coroutine);
			foreach (var obj in objs)
				obj.DOFade(1f, 0f);
			blinkingObjects.Remove(coroutine);
		}
	}

	/// <summary>
	/// Each blink is two fades of duration seconds, so times is doubled. For times 2, alpha goes
	/// min, 1, min, 1, ending opaque when minValue is below 1.
	/// </summary>
	IEnumerator Blink(IEnumerable<GameObject> objs, int times, float duration, float minValue)
	{
		float value = minValue;
		times *= 2;
		do
		{
			foreach (GameObject obj in objs)
				obj.DOFade(value, duration);
			value = value > minValue ? minValue : 1f;
			times--;
			yield return new WaitForSeconds(duration);
		}
		while (times > 0);
	}
	/// <summary>
	/// Unlike StartBlinking, this is not tracked in blinkingObjects, and speed is an alpha step per
	/// frame.
	/// </summary>
	public Coroutine BlinkUnscaled(GameObject objs, int times, float speed, float minValue = 0f)
	{
		return StartCoroutine(DOFadeUnscaled(objs, times, speed, minValue));
	}

	/// <summary>
	/// Reads all child Graphics again on each step and stops if the object has been destroyed. Each
	/// step waits for a full Fade, so times 1 fades down to minValue and then back to 1.
	/// </summary>
	IEnumerator DOFadeUnscaled(GameObject gameObj, int times, float speed, float minValue = 0f)
	{
		float value = minValue;
		times *= 2;
		do
		{
			if (gameObj == null)
				yield break;
			Graphic[] graphics = gameObj.GetComponentsInChildren<Graphic>();
			yield return StartCoroutine(Fade(graphics, speed, value));
			value = value > minValue ? minValue : 1f;
			times--;
		}
		while (times > 0);
	}
	/// <summary>
	/// Frame-based fade: starting from the first graphic's alpha, alpha moves by speed each frame
	/// rather than by time. From 1 to 0 with speed 0.1 takes about ten frames. It needs at least
	/// one graphic, stops early if any is destroyed, and snaps all graphics to endValue at the end.
	/// </summary>
	public IEnumerator Fade(Graphic[] objs, float speed, float endValue)
	{
		float alphaValue = objs[0].color.a;
		bool isDecrease = alphaValue > endValue;
		speed = isDecrease ? -speed : speed;
		do
		{
			alphaValue += speed;
			foreach (Graphic i in objs)
			{
				if (i == null)
					yield break;
				Color tmp = i.color;
				i.color = new Color(tmp.r, tmp.g, tmp.b, alphaValue);
			}
			yield return null;
		} while (objs.FirstOrDefault() != null ? isDecrease ? objs.FirstOrDefault().color.a > endValue : objs.FirstOrDefault().color.a < endValue : false);
		foreach (Graphic i in objs)
			if (i != null)
				i.color = new Color(i.color.r, i.color.g, i.color.b, endValue);
	}
	/// <summary>
	/// Time-based fade on unscaled time, so it runs during pause. Alpha is currentTime / time,
	/// starting at 1 when decreasing and at 0 when increasing; the starting alpha only picks the
	/// direction. With time 2 and endValue 0, alpha is 0.5 after one second.
	/// </summary>
	public IEnumerator UnscaledFade(Graphic[] objs, float time, float endValue)
	{
		float alphaValue = objs[0].color.a;
		bool isDecrease = alphaValue > endValue;
		float currentTime = isDecrease ? time : 0;
		do
		{
			currentTime += isDecrease ? -Time.unscaledDeltaTime : Time.unscaledDeltaTime;
			alphaValue = currentTime / time;
			foreach (Graphic i in objs)
			{
				if (i == null)
					yield break;
				Color tmp = i.color;
				i.color = new Color(tmp.r, tmp.g, tmp.b, alphaValue);
			}
			yield return null;
		} while (isDecrease ? alphaValue > endValue : alphaValue < endValue);
		foreach (Graphic i in objs)
			if (i != null)
				i.color = new Color(i.color.r, i.color.g, i.color.b, endValue);
	}
	/// <summary>
	/// Resets the static pause state and applies the start mixer snapshot.
	/// </summary>
	void Start()
	{
		gameLogOpened.SetActive(false);
		ActivePause = false;
		oldActivePause = false;
		startShapshot.TransitionTo(0f);
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		activePause = false;
	}

	/// <summary>
	/// Blinks the hero's drum icon, plus the big portrait when it shows the same hero; nothing
	/// happens if the hero has no drum icon.
	/// </summary>
	public void BlinkHeroRedBack(Hero hero, bool switchOff)
	{
		var icon = Drum.Icons.SingleOrDefault(h => h.CurrentCharacter == hero);
		if (icon == null)
			return;
		icon.BlinkRedBack(switchOff);
		var bigIcon = GetBigCharacterIcon();
		if (bigIcon != null && bigIcon.CurrentCharacter == hero)
			bigIcon.BlinkRedBack(switchOff);
	}

	public CharacterIconInterfaceUI GetBigCharacterIcon()
	{
		return GetComponentInChildren<CharacterIconInterfaceUI>();
	}

	/// <summary>
	/// Selects the normal snapshot, informs the aggregator and clears active pause before
	/// nextZoneCoro is set, since the ActivePause setter ignores changes once a transition is
	/// flagged. It then starts the routine that loads the world scene.
	/// </summary>
	public void SetFinalZone(ITaskHolder holder, bool fairTransition)
	{
		activatePauseSnapshot(true);
		SingletonComponent<GameSessionControllersAggregator>.Instance.SetNextFinalZone();
		if (ActivePause)
			ActivePause = !ActivePause;
		nextZoneCoro = StartCoroutine(SetFinalZoneRoutine(holder, fairTransition));
	}
	/// <summary>
	/// saveDuringNextZone covers a save during the transition. It stops the routine, removes the
	/// storm and finishes the zone change at once, so the save sees the new zone, then unhooks
	/// itself. The routine also unhooks it when it completes normally.
	/// </summary>
	public void SetNextZone(ITaskHolder holder, bool fairTransition)
	{
		activatePauseSnapshot(true);
		float loadingZoneTime = B.gameSettings.loadingZoneTime;
		saveDuringNextZone = () =>
		{
			StopCoroutine(nextZoneCoro);
			nextZoneCoro = null;
			if (nextZoneBlizzard != null)
				nextZoneBlizzard.Destroy();
			FinalizeNextZone(holder, fairTransition);
			R.game.OnBeforeSaveGame -= saveDuringNextZone;
			saveDuringNextZone = null;
		};
		R.game.OnBeforeSaveGame += saveDuringNextZone;
		if (ActivePause)
			ActivePause = !ActivePause;
		nextZoneCoro = StartCoroutine(SetNextZoneRoutine(holder, loadingZoneTime, fairTransition));
	}

	/// <summary>
	/// Timeline: storm and white screen, loading-screen fade, then the rest of the storm.
	/// remainTime is the storm duration minus the three fixed times: an 8 s storm with the default
	/// 1, 1 and 2 s leaves 4 s, so the loading screen completes in loadingZoneTime + 4. Tests skip
	/// the waits. The zone is finalized and saved while paused.
	/// </summary>
	private IEnumerator SetNextZoneRoutine(ITaskHolder holder, float loadingZoneTime, bool fairTransition)
	{
		B.gameSettings.cheats.softGodMode = true;
		Blizzard prefabBlizzard = new Blizzard();
		nextZoneBlizzard = prefabBlizzard;
		yield return StartNextZone(prefabBlizzard, holder, fairTransition);
		yield return StartCoroutine(LoadingScreen.ShowWithFadeOut(loadingScreenFadeTime, null));
		// wait for blizzard
		yield return new WaitForSeconds(loadingScreenFadeTime);
		float remainTime = prefabBlizzard.Duration - whiteScreenFadeTime - loadingScreenFadeTime - waitSnowTime;
		var completeWithTime = LoadingScreen.CompleteInTime(GameTest.IsTest ? 0 : loadingZoneTime + remainTime);
		if (remainTime > 0)
			yield return new WaitForSeconds(GameTest.IsTest ? 0 : remainTime);
		Destroy(prefabBlizzard.WhtieScreen);
		Pause(true);
		B.gameSettings.cheats.softGodMode = false;
		FinalizeNextZone(holder, fairTransition);
		R.game.OnBeforeSaveGame -= saveDuringNextZone;
		saveDuringNextZone = null;
		if (!GameTest.IsTest)
			GameSessionControllersAggregator.Save();
		yield return completeWithTime;
		LoadingScreen.LoadComplete();
		// Cleared before VisitZone, so NextZoneTransition and LockedKeys release while the zone
		// visit and the loading screen finish.
		nextZoneCoro = null;
		prefabBlizzard.Destroy();
		yield return R.game.world.VisitZone(R.game.world.CurrentZone);
		yield return new WaitUntil(() => !LoadingScreen.Instance.gameObject.activeSelf);
		Pause(false);
	}
	/// <summary>
	/// Loads the world scene instead of finalizing in place. The alien ship image is shown when the
	/// current zone is final, and only then is the soft god mode cheat set.
	/// </summary>
	private IEnumerator SetFinalZoneRoutine(ITaskHolder holder, bool fairTransition)
	{
		Blizzard prefabBlizzard = new Blizzard();
		if (R.game.world.isCurrentZoneFinal)
			B.gameSettings.cheats.softGodMode = true;
		yield return StartNextZone(prefabBlizzard, holder, fairTransition);
		// Cleared right after the storm, before the scene load starts.
		nextZoneCoro = null;
		if (R.game.world.isCurrentZoneFinal)
		{
			LoadingScreen.Show(B.gameSettings.alienShipImage);
			B.gameSettings.cheats.softGodMode = false;
		}
		else
			LoadingScreen.Show(null);
		SceneObj<CharacterMoveController>.SceneInstance.DeselectAnyCharacter();
		SceneManager.LoadSceneAsync("world");
		BurnOutAnomalies();
		prefabBlizzard.Destroy();
	}

	#region next zone rutine functions

	/// <summary>
	/// Moves the team through the holder's door and advances its state only for a fair transition.
	/// It then rebuilds the holder locator's tasks, clears anomalies and advances the world zone.
	/// </summary>
	void FinalizeNextZone(ITaskHolder holder, bool fairTransition)
	{
		Balance.TeleportTeamThroughDoor teleportAction = new Balance.TeleportTeamThroughDoor();
		teleportAction.Action(holder);
		if (fairTransition)
		{
			Balance.SetNextStateAction nextStateAction = new Balance.SetNextStateAction();
			nextStateAction.Action(holder);
		}
		holder.Locator.RebuildTasks();
		BurnOutAnomalies();
		R.game.world.SetNextZone();
	}

	/// <summary>
	/// Shared opening of both transitions; tests skip the snow wait.
	/// </summary>
	private IEnumerator StartNextZone(Blizzard blizzard, ITaskHolder holder, bool fairTransition)
	{
		yield return blizzard.Create(transform, ZoneTransitionBlizzard);
		BurnOutAnomalies();
		TransitHeroes(holder, fairTransition);
		if (!GameTest.IsTest)
			yield return blizzard.WaitForSnow(waitSnowTime, whiteScreenFadeTime);
	}

	/// <summary>
	/// For a fair transition, each hero that can move walks to a point just outside the holder. The
	/// direction is the grid anchor for props, otherwise half the holder's right vector on the
	/// ground plane, scaled by the grid cell size. A random offset at twice the agent radius
	/// spreads heroes on a circle. With cell size 1 and right (1,0,0), the base point is 0.5 units
	/// along x.
	/// </summary>
	private void TransitHeroes(ITaskHolder holder, bool fairTransition)
	{
		if (fairTransition && holder != null)
			foreach (var character in R.game.world.squad.Heroes)
			{
				if (!character.Instance.CanMove)
					continue;

				Vector2 p = Vector2.zero;
				if (holder is PropsEntity)
					p = GridShape.GridAnchorToDirection(((PropsEntity)holder).Anchor);
				else
				{
					var fwdVector = holder.InstanceGameObject.transform.right;
					p = new Vector2(fwdVector.x, fwdVector.z) * 0.5f;
				}

				p *= B.ABC.GridCellSize;

				Vector3 finalPos = holder.InstancePos + new Vector3(p.x, 0f, p.y);

				var angleSpiral = UnityEngine.Random.value * 2 * Mathf.PI;
				var offset = new Vector3(Mathf.Cos(angleSpiral), 0, Mathf.Sin(angleSpiral)) * (character.Instance.AgentRadius * 2f);

				((Hero)character.Instance).SetTargetPoint(finalPos + offset);
			}
	}

	/// <summary>
	/// Kills every NPC in the squad and removes anomalies; it runs at both the start and the end of
	/// a transition.
	/// </summary>
	private void BurnOutAnomalies()
	{
		var team = R.game.world.squad;
		team.Characters.Where(c => c.Instance is NPC)
			.ForEach(npc => npc.Instance.Kill());
		team.RemoveAnomaliesAnyway();
	}
	#endregion

	/// <summary>
	/// Two dialog lanes.
	/// </summary>
	DialogManager dialogs = new DialogManager(2);

	/// <summary>
	/// Keeps dialog lanes as linked lists of (icon tooltip, world tooltip) pairs; a new phrase is
	/// delayed until the phrases ahead of it in its lane have cleared.
	/// </summary>
	public class DialogManager
	{
		List<LinkedList<KeyValuePair<DialogTooltip, DialogTooltip>>> dialogs;
		public DialogManager(int dialogLists)
		{
			dialogs = new List<LinkedList<KeyValuePair<DialogTooltip, DialogTooltip>>>();
			for (int i = 0; i < dialogLists; i++)
				dialogs.Add(new LinkedList<KeyValuePair<DialogTooltip, DialogTooltip>>());
		}
		public void ShowDialog(CharacterEntity entity, Balance.CharacterDescription description, string text, int index, float time, float deferedTime)
		{
			DialogTooltipIcon dialogIcon = UnityEngine.Object.Instantiate(B.res.prefabs.DialogTooltipInterface.asset);
			DialogTooltip dialog = UnityEngine.Object.Instantiate(B.res.prefabs.DialogTooltip.asset);
			// music: dialog
			float fadeTime = B.gameSettings.visual.tooltip.DialogFadeTime;
			// A non-positive time uses the duration derived from the text length.
			time = time > 0f ? time : B.gameSettings.visual.tooltip.PhraseTimeFromCharCount(text.Length);

			ShowDialogTooltip(dialogIcon, description, text);
			// The world tooltip over the speaker shows only an ellipsis; the text goes to the icon
			// tooltip.
			ShowDialogTooltip(dialog, entity, ".\t.\t.");
			if (index == -1)
				index = dialogs.FindIndex(d => d == dialogs.FindMin(list => list.Count));
			UpdateDialogLists(dialogs[index], ref deferedTime, fadeTime);
			dialogs[index].AddLast(new KeyValuePair<DialogTooltip, DialogTooltip>(dialogIcon, dialog));
			// Lanes at or above half the drum's icon count are mirrored.
			if (index >= SceneInstance.Drum.IconsCount() / 2)
				dialogIcon.Flip();

			dialogIcon.Ctor(time, fadeTime, deferedTime);
			dialog.Ctor(time, fadeTime, deferedTime);

			// With no speaker, the world tooltip stays hidden.
			dialog.SetActive(entity != null);
		}
		void ShowDialogTooltip(DialogTooltip dialog, CharacterEntity entity, string text)
		{
			dialog.SetParent(SceneInstance.transform);
			dialog.Speaker = entity != null ? entity.Instance : null;
			dialog.Message = text;
		}
		void ShowDialogTooltip(DialogTooltipIcon dialog, Balance.CharacterDescription description, string text)
		{
			dialog.SetParent(SceneInstance.transform);
			dialog.Description = description;
			dialog.Speaker = null;
			dialog.Message = text;
		}
		/// <summary>
		/// Prunes the lane and grows deferedTime. Destroyed heads and tails are removed, and a
		/// hidden tail is destroyed. A hidden head is then destroyed; a visible head that
		/// ForceDestroy removes adds fadeTime, and one that refuses adds its remaining time plus
		/// fadeTime. RemainTime 3 with fade 0.5 adds 3.5 s.
		/// </summary>
		void UpdateDialogLists(LinkedList<KeyValuePair<DialogTooltip, DialogTooltip>> tooltips, ref float deferedTime, float fadeTime)
		{
			if (tooltips.Count == 0)
				return;
			KeyValuePair<DialogTooltip, DialogTooltip> first = tooltips.First.Value;
			KeyValuePair<DialogTooltip, DialogTooltip> last = tooltips.Last.Value;
			if (first.Key == null)
				tooltips.RemoveFirst();
			if (last.Key != first.Key)
				if (last.Key == null)
					tooltips.RemoveLast();
				else if (!last.Key.IsVisible)
				{ // music: dialog
					last.Key.CancelInvoke();
					last.Value.CancelInvoke();
					Destroy(last.Key.gameObject);
					Destroy(last.Value.gameObject);
					tooltips.RemoveLast();
				}
			if (tooltips.Count > 0)
			{
				first = tooltips.First.Value;
				if (first.Key == null || !first.Key.IsVisible)
				{
					if (first.Key != null)
					{ // music: dialog
						first.Key.CancelInvoke();
						Destroy(first.Key.gameObject);
					}
					if (first.Value != null)
					{ // music: dialog
						first.Value.CancelInvoke();
						Destroy(first.Value.gameObject);
					}
					tooltips.RemoveFirst();
				}
				else if (ForceDestroy(first.Key, first.Value))
				{
					deferedTime += fadeTime;
				}
				else
				{
					// music: dialog
					deferedTime += first.Key.RemainTime;
					deferedTime += fadeTime;
				}
			}
		}
		/// <summary>
		/// Asks both tooltips to remove themselves, and a missing one counts as done. Both calls
		/// run even when the first fails.
		/// </summary>
		bool ForceDestroy(DialogTooltip key, DialogTooltip value)
		{
			bool keyResult = key == null || key.DestroySelf();
			bool valueResult = value == null || value.DestroySelf();
			return keyResult && valueResult;
		}
	}
	public Dictionary<string, double> lastPhraseTime = new Dictionary<string, double>();
}
