/*
 * Drives the main menu. Awake builds the ordered list of buttons, wires up click handlers and
 * sounds, and selects the first active button, while Update maps arrow, WASD, Space and Return
 * keys to moving and clicking the selection. Starting a new game may first offer the tutorial and
 * a save-overwrite warning, then shows the difficulty panel. StartGame then either loads the world
 * scene directly for the tutorial, or clears the world and hands over to character selection
 * through EnableMainMenu. Static flags carry the tutorial and difficulty choices, and whether to
 * open on character selection, across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System;

public class MainMenuScene : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Image background;
    [SerializeField]
    private GameObject backgroundObjects;
    [SerializeField]
    private ButtonWithBrackets continueButton;
    [SerializeField]
    private ButtonWithBrackets newGameButton;
    [SerializeField]
    private ButtonWithBrackets optionsButton;
    [SerializeField]
    private ButtonWithBrackets creditsButton;
    [SerializeField]
    private ButtonWithBrackets tutorialButton;
    [SerializeField]
    private ButtonWithBrackets quitButton;
    [SerializeField]
    private ButtonWithBrackets feedbackButton;
    [SerializeField]
    private ButtonChangeDifficulty startGameChallengeButton;
    [SerializeField]
    private ButtonChangeDifficulty startGameAdventureButton;

    [SerializeField]
    private AudioClip clickSound;
    [SerializeField]
    private AudioClip selectSound;

    [SerializeField]
    private InGameMenuUI ingameMenuPrefab;

    [SerializeField]
    private GameObject CharacterSelectionUI;
    [SerializeField]
    private SceneCharactersSelection interfaceInTeamSelectionScene;
    [SerializeField]
    private GameObject difficulty;
    [SerializeField]
    private GameObject messageUnlocked3rdPersonage;

    [SerializeField] GameObject additionalCanvas = null;
    [SerializeField] GameObject backBlock = null;
    [SerializeField] GameObject creditsPrefab = null;

    [SerializeField] SoundInScene snowStormSound = null;

    [SerializeField] UnityEngine.UI.Text RevisionVersionText = null;

    AsyncOperation operation;

    /// <summary>
    /// Set on every Awake of this menu and never cleared here.
    /// </summary>
    public static bool FromMainMenuScene { get; private set; }
    public static bool TutorialSelected { get; private set; }
    /// <summary>
    /// One-shot request: Awake reads it and resets it, so another scene can reopen this menu
    /// straight on character selection.
    /// </summary>
    public static bool SetCharacterSelectionUIAtStart = false;
    /// <summary>
    /// Becomes true after choosing the adventure difficulty and false after choosing challenge.
    /// </summary>
    public static bool isEasyMode = false;
    private bool messageUnlocked3rdPersonageShown = false;


    void Awake()
    {
        ShowMessageUnlock3rdPers();
        // Must run before the flag is reset below, so the request applies to a single Awake.
        EnableMainMenu(!SetCharacterSelectionUIAtStart);
        SetCharacterSelectionUIAtStart = false;
        FromMainMenuScene = true;
        TutorialSelected = false;
        difficulty.SetActive(false);
        buttons.Clear();
        // Continue joins the navigation order only when it is active, so the arrow keys skip it;
        // the order of these calls is the up/down order.
        if (continueButton.IsActive)
            buttons.Add(continueButton);
        buttons.Add(newGameButton);
        buttons.Add(tutorialButton);
        buttons.Add(optionsButton);
        buttons.Add(creditsButton);
        buttons.Add(quitButton);
        buttonsDifficulty.Add(startGameChallengeButton);
        buttonsDifficulty.Add(startGameAdventureButton);
        foreach (var item in buttons)
        {
            item.UnselectAction = UnselectAll;
            item.ClickSound = clickSound;
            item.SelectSound = selectSound;
        }
        foreach (var item in buttonsDifficulty)
        {
            item.UnselectAction = UnselectAll;
            item.ClickSound = clickSound;
            item.SelectSound = selectSound;
        }

        startGameChallengeButton.Ctor(StartGameChallengeClick);
        startGameAdventureButton.Ctor(StartGameAdventureClick);
        newGameButton.Ctor(StartGameClick);
        continueButton.Ctor(ContinueGame);
        optionsButton.Ctor(ShowOptions);
        tutorialButton.Ctor(StartTutorial);
        creditsButton.Ctor(ShowCredits);
        quitButton.Ctor(Quit);
        this.RevisionVersionText.SetActive(false);

        // FindObjectsOfTypeAll also returns inactive objects, so music managers that were left
        // disabled are switched back on.
        MusicManager[] resMusicManager = Resources.FindObjectsOfTypeAll<MusicManager>();
        foreach (MusicManager musicManager in resMusicManager)
        {
            musicManager.gameObject.SetActive(true);
        }

        // Selects the first active button in navigation order.
        foreach (var b in buttons)
            if (b.IsActive)
            {
                b.Select(true);
                return;
            }
    }

    private bool ignoreTutorial = false;

    public void ShowMessageUnlock3rdPers()
    {
        var sdk = SDK.Instance;
        // Only the first condition of the unlock achievement is checked.
        bool isComplete = interfaceInTeamSelectionScene.UnlockAchievement3rdCharacter.Conditions[0].IsCompleted(sdk);
        // The profile flag makes the message appear once, on the first menu load after the
        // condition is met.
        if (isComplete && !PlayerProfile.ShownUnlock3rdPersonage)
        {
            messageUnlocked3rdPersonage.SetActive(true);
            PlayerProfile.ShownUnlock3rdPersonage = true;
        }
        else
        {
            messageUnlocked3rdPersonage.SetActive(false);
        }
    }

    /// <summary>
    /// OnEnable показывает новую сцену и вроде как TransitionTo в ней живет. Если ставить TransitionTo в Awake() - 
    /// то сцена выключена и он выполняется прямо сразу. Таким образом анимация не занимает 3 сек, а сразу сколько надо нам.
    /// </summary>
    void OnEnable()
    {
        LogModule<LogModuleConfigs.Global>.i("MainMenuUI shown");
        normalSnapshot.TransitionTo(transitionToNormalTime);
        // Unlocks the cursor and resets the music: the idle track from the game settings is
        // swapped in only when it differs, then music is unmuted and permanent idle is turned off.
        Cursor.lockState = CursorLockMode.None;

        if (SingletonComponent<MusicManager>.Instance != null)
        {
            if (SingletonComponent<MusicManager>.Instance.IdleClip != B.gameSettings.soundSettings.idleMusic)
                SingletonComponent<MusicManager>.Instance.SetIdleMusic(B.gameSettings.soundSettings.idleMusic);
            SingletonComponent<MusicManager>.Instance.Mute = false;
            SingletonComponent<MusicManager>.Instance.PermanentIdle = false;
            SingletonComponent<MusicManager>.Instance.PlayActionMusic(false, false);
        }
    }

    [SerializeField]
    private AudioMixerSnapshot normalSnapshot;

    private float transitionToNormalTime = 1f;

    List<ButtonWithBrackets> buttons = new List<ButtonWithBrackets>();
    List<ButtonChangeDifficulty> buttonsDifficulty = new List<ButtonChangeDifficulty>();

    InGameMenuUI optionsWindow;

    void ShowOptions()
    {
        bool show = true;
        // The window is created and shown on first use; later calls toggle whether it is visible.
        if (optionsWindow == null)
        {
            optionsWindow = Instantiate(ingameMenuPrefab);
        }
        else
            show = !optionsWindow.gameObject.activeSelf;
        optionsWindow.EnableWindow(show, true);
    }

    void Quit()
    {
        Application.Quit();
    }

    void Start()
    {

    }

    private void SelectNextDifficulty()
    {
        // Enters the first difficulty button that is not selected, so with two buttons this
        // targets whichever one is not selected.
        foreach (var b in buttonsDifficulty)
            if (!b.IsSelect)
            {
                b.OnPointerEnter();
                return;
            }
    }

    private void SelectNext()
    {
        // Moves the selection one step down with wrap-around: with 6 buttons, index 5 goes to
        // (5+1)%6 = 0. Nothing happens if no button is selected.
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i].IsSelect)
            {
                buttons[i].Select(false);
                buttons[(i + 1) % buttons.Count].Select(true);
                return;
            }
        }
    }

    private void SelectPrev()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i].IsSelect)
            {
                buttons[i].Select(false);
                // Adding Count before the modulo keeps the index non-negative: from index 0 with 6
                // buttons, (0-1+6)%6 = 5.
                buttons[(i - 1 + buttons.Count) % buttons.Count].Select(true);
                return;
            }
        }
    }

    /// <summary>
    /// Every button uses this as its UnselectAction; it clears only the main button list.
    /// </summary>
    void UnselectAll()
    {
        foreach (var button in buttons)
        {
            button.Select(false);
        }
    }

    void StartTutorial()
    {
        TutorialSelected = true;
        StartGame();
    }

    void SendFeedback()
    {
        Application.OpenURL(LC.T(Balance.SingletonBalanceObject<Balance.GameSettings>.Instance.feedbackURL));
    }

    void ShowCredits()
    {
        Instantiate(creditsPrefab);
    }

    void StartGameClick()
    {
        // On the very first game the tutorial is offered. Declining sets ignoreTutorial and
        // re-enters this method, which then falls through to the save warning or straight to the
        // difficulty panel.
        if (PlayerProfile.GamesStarted == 0 && !ignoreTutorial)
        {
            backBlock.SetActive(true);
            YesNoMessageBox.Show("new_game_warning_tutorial", "new_game_tutorial_yes_button", "new_game_tutorial_no_button", additionalCanvas, () =>
            {
                backBlock.SetActive(false);
                TutorialSelected = true;
                StartGame();
            }, () =>
            {
                backBlock.SetActive(false);
                TutorialSelected = false;
                ignoreTutorial = true;
                // Because ignoreTutorial is now set, the re-entry skips the tutorial branch, so
                // the recursion goes only one level deep.
                StartGameClick();
            }, true);
        }
        else if (GameSessionControllersAggregator.SaveExist)
        {
            // A save already exists: confirming opens the difficulty panel, while cancelling only
            // removes the blocker.
            backBlock.SetActive(true);
            YesNoMessageBox.Show("new_game_warning", "new_game_yes_button", "new_game_no_button", additionalCanvas, () =>
            {
                backBlock.SetActive(false);
                difficulty.SetActive(true);
            }, () =>
            {
                backBlock.SetActive(false);
            }, true);
        }
        else
        {
            // No prompt is needed, so the difficulty panel opens with challenge highlighted and
            // adventure not.
            difficulty.SetActive(true);
            startGameChallengeButton.OnPointerEnter();
            startGameAdventureButton.OnPointerExit();
        }
    }

    void StartGameChallengeClick()
    {
        isEasyMode = false;
        difficulty.SetActive(false);
        StartGame();
    }

    void StartGameAdventureClick()
    {
        isEasyMode = true;
        difficulty.SetActive(false);
        StartGame();
    }


    void StartGame()
    {
        // The tutorial goes straight to the world scene; a normal game clears the saved world
        // state and switches this menu to character selection instead of loading.
        if (TutorialSelected)
        {
            LogModule<LogModuleConfigs.Global>.i("TutorialButton clicked in MainMenuUI");
            LoadWorldScene();
        }
        else
        {
            LogModule<LogModuleConfigs.Global>.i("NewGameButton clicked in MainMenuUI");

            GameSessionControllersAggregator.ClearWorld();
            EnableMainMenu(false);
        }
        // Counted on both paths, so the tutorial prompt in StartGameClick appears only while no
        // game has been started.
        PlayerProfile.GamesStarted++;
    }

    public void EnableMainMenu(bool isEnable)
    {
        // Continue stays available when either the current save or an old save exists;
        // ContinueGame tells the two apart.
        continueButton.SetActiveButton(GameSessionControllersAggregator.SaveExist || GameSessionControllersAggregator.OldSaveExist);
        backgroundObjects.SetActive(isEnable);
        // Deactivating this object also stops its Update, so menu keys do nothing while character
        // selection is shown.
        this.gameObject.SetActive(isEnable);
        CharacterSelectionUI.SetActive(!isEnable);

        if (snowStormSound != null)
        {
            if (isEnable)
                snowStormSound.Play();
            else
                snowStormSound.Stop();
        }
    }

    /// <summary>
    /// Static, so other code can load the world through the same loading-screen path.
    /// </summary>
    public static void LoadWorldScene()
    {
        LoadingScreen.Show(null);
        SceneManager.LoadSceneAsync("world");
    }

    void ContinueGame()
    {
        if (GameSessionControllersAggregator.SaveExist)
        {
            LogModule<LogModuleConfigs.Global>.i("ContinueButton clicked in MainMenuUI");
            LoadWorldScene();
        }
        else if (GameSessionControllersAggregator.OldSaveExist)
        {
            // An old save cannot be loaded, so only an acknowledgement box appears, with an empty
            // second label and no second callback. With neither save, nothing happens.
            backBlock.SetActive(true);
            YesNoMessageBox.Show("save_expired_error_dialog", "save_expired_ok", string.Empty, additionalCanvas, () =>
             {
                 backBlock.SetActive(false);
             }, null, true);
        }
    }

    void Update()
    {
        // Menu navigation is suspended while the options window is open.
        if (optionsWindow != null)
            if (optionsWindow.gameObject.activeSelf)
                return;

        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            if (!difficulty.active)
                SelectPrev();
        }
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            if (!difficulty.active)
                SelectNext();
        }
        // Left and right act the same way, alternating between the difficulty buttons.
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            if (difficulty.active)
                SelectNextDifficulty();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            if (difficulty.active)
                SelectNextDifficulty();
        }
        // Clicks the selected button of whichever list is visible, then returns, so one key press
        // makes at most one click.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            if (!difficulty.active)
            {
                foreach (var b in buttons)
                    if (b.IsSelect)
                    {
                        b.OnClick();
                        return;
                    }
            }
            else
            {
                foreach (var b in buttonsDifficulty)
                    if (b.IsSelect)
                    {
                        b.OnClick();
                        return;
                    }
            }
        }
        // Reapplies the selection to the first selected button every frame.
        UpdateActiveButton();
    }

    private void UpdateActiveButton()
    {
        for (int i = 0; i < buttons.Count; i++)
            if (buttons[i].IsSelect)
            {
                buttons[i].Select(true);
                return;
            }
    }
}
