/*
 * Runs an options window with three screens: display, audio and language settings, key bindings,
 * and brightness. ChangeScreen shows one screen, reloads its controls from the player profile and
 * greys out the apply buttons. Edits call MarkChanged, which sets the shared `changed` flag. Every
 * navigation or close goes through CloseAction: with no pending edits it acts at once, and
 * otherwise a yes/no dialog decides whether that screen's apply method runs first. Key rebinding
 * edits a separate `keys` dictionary through the ChangeKey coroutine, and only ControlsApply
 * writes it back to InputController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;

using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class InGameMenuUI : ControlModal
{
	/// <summary>
	/// Grey-level range for the brightBack preview; BrightnessChanged interpolates between them by
	/// the slider's fraction of its maximum.
	/// </summary>
	public float brightColorMin = 0.3f;
	public float brightColorMax = 1.0f;

	enum OptScreen {
		Main,
		Controls,
		Brightness
	}

	/// <summary>
	/// Tells ApplyAll which screen's apply method to run, and tells Update whether the arrow keys
	/// should move the brightness slider.
	/// </summary>
	OptScreen activeScreen;

	public Dropdown resolution;
	public Dropdown quality;
	public Dropdown FPSSettings;
	public Dropdown language;

	public Button applyButton;
	public Button applyKeysButton;
	public Button applyBrightButton;
	public GameObject exitButton;

	public Toggle fullscreen;
	public Toggle customCursor;

	public GameObject mainOptions;
	public GameObject keyOptions;
	public GameObject brightOptions;
	public GameObject brightBack;

	public Slider brightness;
	public Slider sound;
	public Slider music;

	public AudioMixer mixer;
	public AudioClip AudioChecker;
	public AudioMixerGroup AudioCheckerGroup;
	/// <summary>
	/// CheckAudio only records the volume here; Update plays the test clip once the left mouse
	/// button is up, so a whole drag produces one sample.
	/// </summary>
	private bool ChangedAudioSlider = false;
	private float ChangedAudioVolume = 0;
	/// <summary>
	/// Slider positions 0..1 map linearly onto the range from these values to soundMax and
	/// musicMax; OptionsUpdate applies the inverse. With a minimum of -80 and a maximum of 0,
	/// slider 0.75 stores -20, and -20 reads back as (-20+80)/80 = 0.75. Equal minimum and maximum
	/// make that inverse divide by zero.
	/// </summary>
	public float soundMin = -80f;
	public float musicMin = -80f;

	public Text Version;

	[SerializeField] Color enableColor = new Color32(0, 237, 255, 255);
	[SerializeField] Color disableColor = new Color32(148, 148, 148, 255);

	public GameObject keyListItem;

	[SerializeField] GameObject backBlock;
	public float soundMax;
	public float musicMax;

	/// <summary>
	/// True while the shown screen has unapplied edits. CloseAction reads it, and each screen's
	/// load and apply methods reset it.
	/// </summary>
	bool changed;

	/// <summary>
	/// Escape closes the window in Update only when it was opened from the main menu.
	/// </summary>
	bool fromMainMenu;
	/// <summary>
	/// Last fullscreen state seen, so Update can tell when Screen.fullScreen changes and
	/// resynchronise the toggle.
	/// </summary>
	bool fullScreenIsOn;

	/// <summary>
	/// Reached from ChangeKey and BrightnessChanged; it enables all three apply buttons, whichever
	/// screen is shown.
	/// </summary>
	public void MarkChanged() {
		changed = true;
		EnableButton(applyKeysButton, true);
		EnableButton(applyButton, true);
		EnableButton(applyBrightButton, true);
	}

	void EnableButton(Button button, bool enable) {
		button.interactable = enable;
		// The `true` argument lets the label be found even on an inactive child.
		button.gameObject.GetComponentInChildren<Text>(true).color = enable ? enableColor : disableColor;
	}

	public void CheckAudio(Slider Slider){
		ChangedAudioVolume = Slider.value;
		ChangedAudioSlider = true;
	}
		
	private void OnClickSound() {
		SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
	}

	YesNoMessageBox applyDialog;
	YesNoMessageBox exitDialog;
		
	/// <summary>
	/// Each screen's load step may mark changes; for example, BrightnessUpdate calls
	/// BrightnessChanged. The apply buttons are therefore disabled last. Clearing
	/// changeKeyCoroutine lets the close and capture guards pass again, but it does not stop a
	/// running coroutine.
	/// </summary>
	void ChangeScreen(OptScreen screen) {
		mainOptions.SetActive(screen == OptScreen.Main);
		if (screen == OptScreen.Main)
			OptionsUpdate();

		keyOptions.SetActive(screen == OptScreen.Controls);
		if (screen == OptScreen.Controls) {
			ControlsSync();
			ControlsUpdate();
		}
		changeKeyCoroutine = null;

		brightOptions.SetActive(screen == OptScreen.Brightness);
		brightBack.SetActive(screen == OptScreen.Brightness);
		if (screen == OptScreen.Brightness) {
			BrightnessUpdate();
		}

		activeScreen = screen;

		EnableButton(applyKeysButton, false);
		EnableButton(applyButton, false);
		EnableButton(applyBrightButton, false);
	}
		
	/// <summary>
	/// Returns false when the request is refused: while the exit dialog is open, while a key
	/// capture runs, or when closing with unapplied edits. In that last case CloseAll shows the
	/// apply dialog instead. The game is paused or unpaused only when a GamePanel exists and no
	/// tutorial is selected.
	/// </summary>
	public bool EnableWindow(bool enable, bool mainMenu = false)
	{
		if (exitDialog != null)
			return false;

		if (enable) {
			if (SceneObj<GamePanel>.SceneInstanceSilent != null && !MainMenuScene.TutorialSelected) {
				SceneObj<GamePanel>.SceneInstance.Pause(true);
			}
			ChangeScreen(OptScreen.Main);

			LogModule<LogModuleConfigs.UISystem>.i("Options opened");
		} else {
			if (changeKeyCoroutine != null)
				return false;

			// CloseAll's close path is JustClose, which clears `changed` before calling back here,
			// so the second call gets past this check.
			if (changed) {
				CloseAll();
				return false;
			}

			if (SceneObj<GamePanel>.SceneInstanceSilent != null && !MainMenuScene.TutorialSelected) {
				SceneObj<GamePanel>.SceneInstance.Pause(false);
			}
				
			LogModule<LogModuleConfigs.UISystem>.i("Options closed");
		}
			
		// A close call uses the default `mainMenu` of false, so it also resets fromMainMenu.
		fromMainMenu = mainMenu;
		gameObject.SetActive(enable);
		language.gameObject.transform.parent.SetActive(mainMenu);

		EnableButton(applyButton, false);
		EnableButton(applyKeysButton, false);
		EnableButton(applyBrightButton, false);

		exitButton.SetActive(!mainMenu);
		exitButton.GetComponentInChildren<TranslateText>(true).LocalizationKey = MainMenuScene.TutorialSelected ? "exit_tutorial" : "exit_options";
		if (mainMenu && backBlock != null) {
			backBlock.GetComponent<Image>().color = new Color32(0, 0, 0, 167);
		}

		return true;
	}

	/// <summary>
	/// Only one apply dialog exists at a time. A request made while one is open is dropped, and its
	/// callback never runs.
	/// </summary>
	void ApplyDialog(Action<bool> callback) {
		OnClickSound();
		if (applyDialog != null)
			return;
		Action<bool> action = (bool r) => {
			callback(r);
			applyDialog = null;
		};
		applyDialog = YesNoMessageBox.Show("opt_dialog_unapplied", "opt_dialog_apply", "opt_dialog_forget_changes", gameObject, action, true);
	}

	void ExitDialog() {
		OnClickSound();
		if (exitDialog != null)
			return;
		// Answering yes unpauses the game, saves the session and loads the main menu scene. While
		// the dialog is open, exitDialog also blocks EnableWindow.
		Action<bool> action = (bool r) => {
			if (r) {
				GamePanel.ActivePause = false;
				SceneObj<GamePanel>.SceneInstance.Pause(false);

				GameSessionControllersAggregator.Save();
				SceneManager.LoadScene("MainMenuScene");
			}
			exitDialog = null;
		};
		exitDialog = YesNoMessageBox.Show(MainMenuScene.TutorialSelected ? "opt_dialog_exit_tutorial_message" : "opt_dialog_exit_message", "opt_dialog_exit", "opt_dialog_stay", gameObject, action, true);
	}

	/// <summary>
	/// When there are pending edits, yes runs the apply callback and then the close callback, and
	/// no runs only the close callback. The discarded edits stay out of the profile, and the next
	/// screen load reads from the profile.
	/// </summary>
	void CloseAction(Action closeCallback, Action applyCallback) {
		if (!changed) {
			closeCallback();
			return;
		}
		Action<bool> callback = (bool r) => {
			if (r)
				applyCallback();
			closeCallback();
		};
		ApplyDialog(callback);
	}
	void JustClose() {
		// Cleared first so EnableWindow(false) does not send this close back into the apply
		// dialog.
		changed = false;
		changeKeyCoroutine = null;
		EnableWindow(false);
		OnCloseButton();
	}
		
	void Update() {
		if (ChangedAudioSlider && !Input.GetKey(KeyCode.Mouse0)) {
			// The test clip plays on a new 3D audio source at the recorded slider value, and that
			// source is destroyed after the clip's length.
			AudioSource audio = AudioSourceCreator.Create3DAudioSource();
			audio.clip = AudioChecker;
			if (AudioCheckerGroup != null) {
				audio.outputAudioMixerGroup = AudioCheckerGroup;
			}
			audio.volume = ChangedAudioVolume;
			audio.Play();
			Destroy(audio, audio.clip.length);
			ChangedAudioSlider = false;
		}
		// Runs only when the real fullscreen state moves away from the last seen one. A toggle
		// that has drifted is pulled back in line, and the tracker ends up equal to
		// Screen.fullScreen either way.
		if (fullScreenIsOn != Screen.fullScreen) {
			if (fullscreen.isOn != Screen.fullScreen) {
				fullScreenIsOn = Screen.fullScreen;
				fullscreen.isOn = Screen.fullScreen;
			}
			fullScreenIsOn = fullscreen.isOn;
		}
			
		// Also requires that no child named "Blocker" exists under this window.
		if (fromMainMenu && Input.GetKeyDown(KeyCode.Escape) && exitDialog == null && !gameObject.transform.FindChild("Blocker")) {
			EnableWindow(false);
		}
		if (activeScreen == OptScreen.Brightness) {
			// Each arrow press moves the slider by one unit and refreshes the preview.
			if (Input.GetKeyDown(KeyCode.LeftArrow)) { 
				brightness.value -= 1;
				BrightnessChanged();
			}
			if (Input.GetKeyDown(KeyCode.RightArrow)) { 
				brightness.value += 1;
				BrightnessChanged();
			}
		}
	}
		
	/// <summary>
	/// Writes the main screen's controls to the profile; the language is written only while the
	/// main menu scene is active. OptionsUpdate then runs one frame later and resets `changed`, so
	/// the controls are reread after that frame has passed.
	/// </summary>
	public void OptionsApply() {
		OnClickSound();
		PlayerProfile.Quality = quality.value;
		PlayerProfile.FPSSettings = FPSSettings.value;
		if (SceneManager.GetActiveScene().name == "MainMenuScene")
			PlayerProfile.LangCode = Language.settings.availableLanguges[language.value];

		// Indexes the list built by the last OptionsUpdate, so the main screen must have been
		// loaded first; ChangeScreen(Main) does this.
		Resolution current = resolutions[resolution.value];
		PlayerProfile.SetResolution(current.width, resolutions[resolution.value].height);
		PlayerProfile.FullScreen = fullscreen.isOn;
		PlayerProfile.CustomCursor = customCursor.isOn;
		// Sliders run 0 to 1 and are stored as the profile's linear volumes; with soundMin 0 and
		// soundMax 1, a value of 0.5 stores 0.5.
		PlayerProfile.Sound = Mathf.Lerp(soundMin, soundMax, sound.value);
		PlayerProfile.Music = Mathf.Lerp(musicMin, musicMax, music.value);

		StartCoroutine(UpdateDeferred());
	}
		
	IEnumerator UpdateDeferred() {
		yield return null;
		OptionsUpdate();
	}

	List<Resolution> resolutions;
	void OptionsUpdate()
	{
		Resolution currentResolution = Screen.currentResolution;
		// Only modes at least 720 high are offered. If the window size is missing from the list,
		// the display's current resolution is appended and selected. For example, a 1000x600
		// window falls outside the filter, so the appended entry becomes the last index.
		resolutions = Screen.resolutions.FindAll(r => r.height >= 720).ToList();
		int currentResolutionIndex = resolutions.FindIndex(r => r.width == Screen.width && r.height == Screen.height);
		if (currentResolutionIndex < 0) {
			resolutions.Add(Screen.currentResolution);
			currentResolutionIndex = resolutions.Count - 1;
		}
		resolution.ClearOptions();
		resolution.AddOptions(resolutions.Select(r => r.width + "x" + r.height).ToList());
		resolution.value = currentResolutionIndex;

		// The dropdown index is stored directly as PlayerProfile.Quality, so the options must keep
		// the order of QualitySettings.names.
		List<string> qualities = QualitySettings.names.Select(q => LC.T("Quality_" + q)).ToList();
		quality.ClearOptions();
		quality.AddOptions(qualities);
		quality.value = PlayerProfile.Quality;

		// PlayerProfile.FPSSettings stores the index: 0 means no limit, 1 VSync and 2 thirty
		// frames per second.
		List<string> FPS = new List<string>();
		FPS.Add(LC.T("FPS_No_Limit"));
		FPS.Add(LC.T("FPS_VSync"));
		FPS.Add(LC.T("FPS_30FPS"));
		FPSSettings.ClearOptions();
		FPSSettings.AddOptions(FPS);
		FPSSettings.value = PlayerProfile.FPSSettings;

		sound.value = (PlayerProfile.Sound - soundMin) / (soundMax - soundMin) ;
		music.value = (PlayerProfile.Music - musicMin) / (musicMax - musicMin);

		List<string> langNames = Language.settings.availableLanguges.Select(l => LC.T("Language_" + l.ToString())).ToList();
		language.ClearOptions();
		language.AddOptions (langNames);
		// FindIndex yields -1 when the profile's language code is not in the available list.
		language.value = Language.settings.availableLanguges.FindIndex(l => l == PlayerProfile.LangCode);

		fullScreenIsOn = Screen.fullScreen;
		fullscreen.isOn = Screen.fullScreen;
		customCursor.isOn = PlayerProfile.CustomCursor;
		FPSSettings.value = PlayerProfile.FPSSettings;

		// Cleared only after every control has been loaded, so the screen opens with no pending
		// edits.
		changed = false;

		Balance.WorldGenerationSettings.EditorSettings ed = B.worldGeneration.Editor;
		Version.text = string.Format("{0}.{1}.{2}", ed.versionMajor, ed.versionFeature, ed.versionBugfix);
	}

	/// <summary>
	/// Leaving the main screen with pending edits offers OptionsApply before the switch.
	/// </summary>
	public void BrightnessClicked() {
		OnClickSound();
		CloseAction(() => { ChangeScreen(OptScreen.Brightness); }, OptionsApply);
	}

	public void ControlsClicked() {
		OnClickSound();
		CloseAction(() => { ChangeScreen(OptScreen.Controls); }, OptionsApply);
	}

	public void OptionsCloseClicked() {
		OnClickSound();
		// ApplyAll chooses the apply method from activeScreen.
		CloseAction(JustClose, ApplyAll);
	}

	public void OptionsExitClicked() {
		OnClickSound();
		CloseAction(ExitDialog, OptionsApply);
	}

	void ApplyAll() {
		OnClickSound();
		switch (activeScreen) {
		case OptScreen.Main:
			OptionsApply();
			break;
		case OptScreen.Brightness:
			BrightnessApply();
			break;
		case OptScreen.Controls:
			ControlsApply();
			break;
		}
	}

	void CloseAll() {
		OnClickSound();
		CloseAction(JustClose, ApplyAll);
	}
			
	Coroutine changeKeyCoroutine;

	/// <summary>
	/// Before capturing, scans the other bindings and refuses with red text if one shares this
	/// slot's current key. For example, if Jump and Fire both have primary Space, clicking Jump's
	/// primary slot turns it red, and no capture starts. Otherwise it waits frame by frame: Escape
	/// cancels, and the first key pressed in AllKeyCodes order becomes the new binding. The new key
	/// itself is not checked against the others.
	/// </summary>
	IEnumerator ChangeKey(Text text, PlayerProfile.TwoKeyCode key, bool primary) {
		foreach (KeyValuePair<PlayerProfile.Keys, PlayerProfile.TwoKeyCode> pair in keys)
		{
			if (pair.Value == key)
				continue;
			if (primary) {
				if (pair.Value.primary == KeyCode.None)
					continue;
				if (pair.Value.primary == pair.Value.secondary)
					continue;
			} else {
				if (pair.Value.secondary == KeyCode.None)
					continue;
			}

			if (primary ? key.secondary == pair.Value.primary: key.primary == pair.Value.secondary)
				continue;
			if (primary ? key.primary == pair.Value.primary: key.secondary == pair.Value.secondary) {
				text.color = new Color32(255, 0, 0, 255);
				// Let go a frame later, once the click has stored this capture.
				yield return null;
				changeKeyCoroutine = null;
				yield break;
			}
		}
			
		KeyCode code = KeyCode.None;
		while (code == KeyCode.None) {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				text.color = new Color32(255, 255, 255, 255);
				changeKeyCoroutine = null;
				yield break;
			}
			foreach (KeyCode keyCode in KeyCodeExtension.AllKeyCodes) {
				if (Input.GetKeyDown(keyCode)) {
					code = keyCode;
					break;
				}
			}
			yield return null;
		}

		if (primary) {
			key.primary = code;
			// Removes the "Alpha" prefix, so KeyCode.Alpha1 is shown as "1".
			text.text = code.ToString().Replace("Alpha", string.Empty);
		} else {
			key.secondary = code;
			text.text = code.ToString().Replace("Alpha", string.Empty);
		}
		// Edits the entry from `keys`; InputController sees the change only after ControlsApply.
		MarkChanged();
		text.color = new Color32(255, 255, 255, 255);
		changeKeyCoroutine = null;
	}

	/// <summary>
	/// Working set of bindings for the controls screen, filled by ControlsSync from
	/// InputController.keys.Clone(false).
	/// </summary>
	Dictionary<PlayerProfile.Keys, PlayerProfile.TwoKeyCode> keys;
	void ControlsSync() {
		keys = InputController.keys.Clone(false);
		changed = false;
	}

	void ControlsUpdate() {
		// The template is hidden first, so the loop that destroys active siblings removes only
		// earlier rows and spares it.
		keyListItem.SetActive(false);

		var toDestroy = new List<GameObject>();
		var parent = keyListItem.gameObject.transform.parent;
		for (int i = 0; i < parent.childCount; i++)
		{
			GameObject child = parent.GetChild(i).gameObject;
			if (!child.activeSelf)
				continue;

			toDestroy.Add(child);
		}
		toDestroy.ForEach(d => Destroy(d));

		// Rows stack downward by each row's height: with 40-high rows they sit at y 0, -40 and
		// -80.
		float yPos = 0f;

		foreach (var pair in keys)
		{
			GameObject item = Instantiate(keyListItem);
			item.SetParent(parent);
			item.SetActive(true);

			Text keyP = item.transform.FindChildRecursively("KeyP").GetComponent<Text>();
			Text keyS = item.transform.FindChildRecursively("KeyS").GetComponent<Text>();

			Transform name = item.transform.FindChildRecursively("Name");
			// Captured per iteration, so each row's listeners edit that row's own entry.
			PlayerProfile.TwoKeyCode keyValue = pair.Value;

			Button buttonP = item.transform.FindChildRecursively("ButtonP").GetComponent<Button>();
			buttonP.onClick.AddListener(() => { 
				// Ignores clicks while another capture is still running.
				if (changeKeyCoroutine != null)
					return;
				changeKeyCoroutine = buttonP.StartCoroutine(ChangeKey(keyP, keyValue, true));
			});


			Button buttonS = item.transform.FindChildRecursively("ButtonS").GetComponent<Button>();
			buttonS.onClick.AddListener(() => { 
				if (changeKeyCoroutine != null)
					return;
				changeKeyCoroutine = buttonP.StartCoroutine(ChangeKey(keyS, keyValue, false));
			});

			keyP.text = pair.Value.primary.ToString().Replace("Alpha", string.Empty);
			keyS.text = pair.Value.secondary.ToString().Replace("Alpha", string.Empty);
			name.GetComponent<TranslateText>().LocalizationKey = "key_" + pair.Key;

			item.transform.localPosition = new Vector3(0f, yPos, 0f);
			yPos -= (item.transform as RectTransform).sizeDelta.y;
		}
	}

	public void ControlsApply() {
		OnClickSound();
		// Copies the working set into InputController and saves each binding; `keys` stays in use
		// as the working set afterwards.
		InputController.keys = keys.Clone(false);
		InputController.keys.ForEach(pair => pair.Value.Save(pair.Key));
		changed = false;
	}

	public void ControlsBackClicked() {
		OnClickSound();
		CloseAction(() => { ChangeScreen(OptScreen.Main); }, ControlsApply);
	}

	public void ControlsCloseClicked() {
		OnClickSound();
		CloseAction(() => { ChangeScreen(OptScreen.Main); }, ControlsApply);
	}

	public void RestoreToDefaultClick() {
		OnClickSound();
		// Forced to true so CloseAction always asks. Yes resets the bindings and returns to the
		// main screen; no only returns.
		changed = true;
		CloseAction(() => { ChangeScreen(OptScreen.Main); }, RestoreToDefault);
	}

	public void RestoreToDefault() {
		OnClickSound();
		PlayerProfile.ResetKeys();
		InputController.keys = PlayerProfile.GetKeys();
		ControlsSync();
		ControlsUpdate();
		EnableButton(applyKeysButton, false);
	}

	public void BrightnessChanged() {
		// With a minimum of 0.3, a maximum of 1.0 and slider 5 of 10, b = 0.65, a mid grey.
		float b = Mathf.Lerp(brightColorMin, brightColorMax, brightness.value / brightness.maxValue);
		brightBack.GetComponent<Image>().color = new Color(b, b, b, 1f);

		MarkChanged();
	}

	void BrightnessUpdate() {
		// The profile stores brightness as a fraction from 0 to 1, and the slider shows that
		// fraction times its maximum. `changed` is reset after BrightnessChanged because that call
		// marks the screen as edited.
		brightness.value = PlayerProfile.Brightness * brightness.maxValue;
		BrightnessChanged();
		changed = false;
	}

	public void BrightnessApply() {
		OnClickSound();
		// Stores the fraction and returns to the main screen. On the close path the main screen is
		// loaded just before JustClose hides the window.
		PlayerProfile.Brightness = brightness.value / brightness.maxValue;
		changed = false;
		EnableButton(applyButton, false);
		ChangeScreen(OptScreen.Main);
	}

	public void BrightnessBackClicked() {
		OnClickSound();
		CloseAction(() => { ChangeScreen(OptScreen.Main); }, BrightnessApply);
	}

	public void BrightnessCloseClicked() {
		OnClickSound();
		CloseAction(JustClose, BrightnessApply);
	}

	protected override void DoClose ()
	{
		OnCloseButton();
	}

	/// <summary>
	/// Makes backBlock fully transparent again, undoing the dark tint EnableWindow applies when the
	/// window is opened from the main menu.
	/// </summary>
	public void OnCloseButton()
	{
		if (backBlock != null) {
			backBlock.GetComponent<Image>().color = new Color32(0, 0, 0, 0);
		}
	}

	protected override Action OnBackButton(Transform parent) {
		return OnCloseButton;
	}

	public override bool OnBackButton()
	{
		OnCloseButton();
		return true;
	}
}
