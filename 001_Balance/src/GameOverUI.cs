/*
 * Runs the game-over screen. Start moves to an audio snapshot, clears the world outside the
 * tutorial, disables InputController, wires the new-game button (hidden in the tutorial) and the
 * quit button, and selects the first active one. Arrow and WASD keys cycle the selection, and
 * Space or Return clicks it. Either choice unpauses the game, then shows the dungeon, instantiates
 * the blizzard prefab and loads MainMenuScene, holding activation for TransitionTime; the Clicked
 * flag lets only the first choice act.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Audio;
using System;
using DG.Tweening;

public class GameOverUI : MonoBehaviour
{
    [SerializeField]
    private AudioMixerSnapshot audioSnapshot;

    [SerializeField]
    private float audioTransitionTime = 0.5f;
    [SerializeField]

    private Image background;

    [SerializeField]
    private ButtonWithBrackets newGameButton;

    [SerializeField]
    private ButtonWithBrackets quitButton;

    [SerializeField]
    private AudioClip clickSound;

    [SerializeField]
    private AudioClip selectSound;

    [SerializeField]
    private GameObject CharacterSelectionUI;

    [SerializeField]
    private GameObject ZoneTransitionBlizzard;

    [SerializeField]
    private float TransitionTime = 2f;

    [SerializeField]
    private bool HideUI = true;

    [HideInInspector]
    public static bool active
    {
        get
        {
            var p = FindObjectOfType<GameOverUI>();
            return p != null && p.gameObject.activeInHierarchy;
        }
    }

    private AsyncOperation operation;

    private bool Clicked = false;

    void MainMenu()
    {
        // Blocks a second click, by mouse or keyboard, from starting another transition.
        if (Clicked)
            return;

        Clicked = true;

        Log.i("Quit Button clicked in GameOverUI");
        GamePanel.SceneInstance.Pause(false);
        StartCoroutine(TransitionRoutine(false));
    }

    void StartGame()
    {
        if(Clicked)
            return;

        Clicked = true;

        Log.i("New Game Button clicked in GameOverUI");
        GamePanel.SceneInstance.Pause(false);
        StartCoroutine(TransitionRoutine(true));
    }

    private List<ButtonWithBrackets> buttons = new List<ButtonWithBrackets>();

    void Start()
    {
        audioSnapshot.TransitionTo(audioTransitionTime);

        if(!R.game.world.IsInTutorial)
            GameSessionControllersAggregator.ClearWorld();

        var inputController = FindObjectOfType<InputController>();
        if (inputController)
        {
            inputController.enabled = false;
            Log.i("Disable InputController");
        }

        // List order sets the navigation order: new game then quit, or quit alone in the tutorial.
        if (!R.game.world.IsInTutorial)
            buttons.Add(newGameButton);

        buttons.Add(quitButton);

        foreach (var b in buttons)
        {
            b.UnselectAction = UnselectAll;
            b.ClickSound = clickSound;
            b.SelectSound = selectSound;
        }

        if (!R.game.world.IsInTutorial)
            newGameButton.Ctor(StartGame);
        else
            newGameButton.SetActive(false);

        quitButton.Ctor(MainMenu);

        // Only the first active button is selected.
        foreach (var b in buttons)
        {
            if (b.IsActive)
            {
                b.Select(true);
                break;
            }
        }
    }

    void OnEnable()
    {
        // The dungeon stays hidden while this screen shows, and TransitionRoutine shows it again.
        GameSessionControllersAggregator.Instance.Dungeon.SetActive(false);
        Log.i("GameOverUI shown");
    }

    private void SelectNext()
    {
        for(int i = 0; i < buttons.Count; i++)
        {
            if(buttons[i].IsSelect)
            {
                buttons[i].Select(false);
                // With two buttons, index 1 wraps to 0; in SelectPrev, index 0 wraps to (0-1+2)%2
                // = 1. When nothing is selected, neither method does anything.
                buttons[(i + 1) % buttons.Count].Select(true);
                break;
            }
        }
    }

    private void SelectPrev()
    {
        for(int i = 0; i < buttons.Count;i++)
        {
            if(buttons[i].IsSelect)
            {
                buttons[i].Select(false);
                buttons[(i - 1 + buttons.Count) % buttons.Count].Select(true);
                break;
            }
        }
    }

    private void UnselectAll()
    {
        foreach (var b in buttons)
            b.Select(false);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
            SelectPrev();
        if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
            SelectNext();
        // Clicks only the first selected button.
        if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            foreach (var b in buttons)
                if (b.IsSelect)
                {
                    b.OnClick();
                    break;
                }
    }

    IEnumerator TransitionRoutine(bool toCharacterSelection)
    {
        GameSessionControllersAggregator.Instance.Dungeon.SetActive(true);
        if(HideUI)
            GetComponent<Canvas>().enabled = false;

        // Yielding the nested iterator makes this routine wait until the whole transition
        // finishes.
        yield return TransitionToMainMenu(ZoneTransitionBlizzard, toCharacterSelection, TransitionTime);
    }

    /// <summary>
    /// Takes the prefab, target flag and delay as parameters, so it uses no GameOverUI instance
    /// state.
    /// </summary>
    static public IEnumerator TransitionToMainMenu(GameObject ZoneTransitionBlizzard, bool toCharacterSelection, float TransitionTime)
    {
        GameSessionControllersAggregator.Instance.Dungeon.SetActive(true);

        GameObject zoneTransitionBlizzard = Instantiate<GameObject>(ZoneTransitionBlizzard);

        yield return null;

        // A static value survives the scene load, so it is set before loading begins.
        MainMenuScene.SetCharacterSelectionUIAtStart = toCharacterSelection;

        AsyncOperation acyncLoad = SceneManager.LoadSceneAsync("MainMenuScene");
        // The scene loads in the background but is not activated until the flag is set after
        // TransitionTime seconds, which keeps the blizzard on screen that long.
        acyncLoad.allowSceneActivation = false;

        yield return new WaitForSeconds(TransitionTime);

        acyncLoad.allowSceneActivation = true;
        yield return acyncLoad;
    }
}
