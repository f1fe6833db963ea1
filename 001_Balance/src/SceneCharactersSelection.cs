/*
 * Runs the team selection screen: a grid of character icons, a row of slots for the chosen team, a
 * description panel and a start button. Clicking an icon selects it and shows its description.
 * Clicking the selected icon again, or the plus on an empty slot, puts that character into the
 * first free slot and records it in the static electedCharacters list; the list's size against
 * MinCharactersToStart enables or disables the start button. Starting plays the button animation,
 * loads the world scene in the background, can play an intro movie, then activates the scene; from
 * then on disableWindow blocks slot changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Balance;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.UI;


public class SceneCharactersSelection : MonoBehaviour
{

    public Balance.CharactersPreset charactersPreset;
    List<CharactersSelectionPersonageIcon> IconPlaceInstances = new List<CharactersSelectionPersonageIcon>();
    List<CharacterSelectionSlot> SlotInstances = new List<CharacterSelectionSlot>();
    /// <summary>
    /// Only ever set, to true, in Awake; the setter is private.
    /// </summary>
    public static bool FromSceneCharactersSelection { get; private set; }

    public Achievement UnlockAchievement3rdCharacter;

    [SerializeField]
    MainMenuScene mainMenu;
    [SerializeField]
    private BioStartWindowUI description;
    [SerializeField]
    private Balance.GameSettings gameSettings;
    public GameObject IconPlacePrefab;
    public GameObject FullLengthIconPlacePrefab;
    public bool SkipIntroMovie;

    [SerializeField] GameObject charactersList1;
    [SerializeField] GameObject charactersList2;
    [SerializeField] GameObject selectedCharactersList;
    [SerializeField] CustomButton startButton;
    [SerializeField] AudioClip playClickSound;
    [SerializeField]  Renderer Movie;
    private bool MovieIsPlaying;

    IEnumerable<CharacterDescription> characters;
    bool startGameClicked;

    [SerializeField]
    Text startButtonLabel;

    [SerializeField] float afterButoonClickDelay = 0.1f;
    bool disableWindow;
    /// <summary>
    /// Total number of slots drawn, from game settings; FreeCharacterSlotsCount is how many of them
    /// are unlocked.
    /// </summary>
    public int CharacterSlotsCount
    {
        get
        {
            return gameSettings.charactersCount;
        }
    }
    public int FreeCharacterSlotsCount
    {
        get { return gameSettings.unlockedCharactersCount; }
    }

    /// <summary>
    /// Never asks for more characters than there are unlocked slots: with a minimum of 3 and 2
    /// unlocked slots, 2 are enough.
    /// </summary>
    public int MinCharactersToStart
    {
        get
        {
            return gameSettings.minCharactersToStart <= FreeCharacterSlotsCount
                ? gameSettings.minCharactersToStart
                : FreeCharacterSlotsCount;
        }
    }

    /// <summary>
    /// Static, so the chosen team outlives this object. Its order follows slot order because
    /// AddElectedCharacter inserts at the index of the first empty slot.
    /// </summary>
    public static List<CharacterDescription> electedCharacters = new List<CharacterDescription>();

    Animator startButtonAnimator;
    AsyncOperation operation;

    /// <summary>
    /// On the first activation OnEnable runs before Start, when no icons exist yet, so the early
    /// return leaves building to Start. On later activations the icons are rebuilt and every filled
    /// slot goes through PlusMinusClick, which empties it and removes its character from
    /// electedCharacters, so the screen reopens with an empty team.
    /// </summary>
    void OnEnable()
    {
        startGameClicked = false;
        LogModule<LogModuleConfigs.Global>.i("TeamSelectionScene  shown");
        if (IconPlaceInstances.Count == 0)
        {
            return;
        }
        InsertIcons(characters, gameSettings.openedCharactersCount);
        
        foreach (var slot in SlotInstances)
        {
            if (slot.currentCharacter != null)
                PlusMinusClick(slot);
        }
        FillDescription(IconPlaceInstances[0].currentCharacter, IconPlaceInstances[0]);
        IconPlaceInstances[0].IsSelected = true;
    }

    void Awake()
    {
        // The movie renderer stays hidden until the intro plays.
        Movie.SetActive(false);
        FromSceneCharactersSelection = true;
        startButtonAnimator = startButton.gameObject.GetComponentInChildren<Animator>();
        startButtonAnimator.SetBool("isClicked", false);
        // Cached so ColorButtonImages can tint every image of the start button.
        images = startButton.gameObject.GetComponentsInChildren<Image>();
    }

    Image[] images;

    /// <summary>
    /// Builds icons and slots, selects the first icon, and shows the start button disabled with a
    /// half-transparent label, since no character is elected yet.
    /// </summary>
    void Start()
    {
        characters = charactersPreset.AllCharacters;
        InsertIcons(characters, gameSettings.openedCharactersCount);
        InsertFullLengthIcons();
        startButton.interactable = false;
        FillDescription(IconPlaceInstances[0].currentCharacter, IconPlaceInstances[0]);
        IconPlaceInstances[0].IsSelected = true;
        ColorButtonImages(startButton.colors.disabledColor);
        var c = startButtonLabel.color;
        startButtonLabel.color = new Color(c.r, c.g, c.b, 0.5f);
    }

    private void ColorButtonImages(Color color)
    {
        foreach (var im in images)
        {
            im.color = color;
        }
    }
    /// <summary>
    /// Recreates CharacterSlotsCount slots; slot indexes from FreeCharacterSlotsCount upward are
    /// locked. Each slot gets callbacks for its plus/minus click, for filling it with a given
    /// character, and for showing a description.
    /// </summary>
    void InsertFullLengthIcons()
    {
        selectedCharactersList.transform.DestroyAllChildren();
        for (int i = 0; i < CharacterSlotsCount; i++)
        {
            var go = Instantiate(FullLengthIconPlacePrefab);
            go.transform.SetParent(selectedCharactersList);
            CharacterSelectionSlot icon = go.GetComponent<CharacterSelectionSlot>();
            var sdk = SDK.Instance;
            // Unless settings turn achievement unlocks off, the unlocked slot count is set from
            // the first condition of the achievement: 3 if it is completed, otherwise 2. This runs
            // before locked is computed, so it changes which slots are locked.
            if (!SingletonBalanceObject<GameSettings>.Instance.DontUnlockByAchievements)
                if (UnlockAchievement3rdCharacter.Conditions[0].IsCompleted(sdk))
                {
                    SingletonBalanceObject<GameSettings>.Instance.unlockedCharactersCount = 3;
                }
                else
                {
                    SingletonBalanceObject<GameSettings>.Instance.unlockedCharactersCount = 2;
                    PlayerProfile.ShownUnlock3rdPersonage = false;
                }
            // With 2 unlocked slots and 4 slots in total, indexes 2 and 3 are locked.
            var locked = i > FreeCharacterSlotsCount - 1;
            if (!locked)
                icon.Init(true, () =>
                    {
                        PlusMinusClick(icon);
                    },
                    (CharacterDescription, CharacterSelectionSlot) =>
                    {
                        FillSlot(CharacterDescription, CharacterSelectionSlot);
                    },
                    FillDescription);
            else
                icon.Init(false, () =>
                    {
                        PlusMinusClick(icon);
                    },
                    (CharacterDescription, CharacterSelectionSlot) =>
                    {
                        FillSlot(CharacterDescription, CharacterSelectionSlot);
                    },
                    FillDescription);

            SlotInstances.Add(icon);
        }
    }

    /// <summary>
    /// Rebuilds the icon grid, splitting the characters over two lists.
    /// </summary>
    void InsertIcons(IEnumerable<CharacterDescription> insertedCharacters, int openedCharacters)
    {

        var insertNo = 0;
        IconPlaceInstances.Clear();
        charactersList1.transform.DestroyAllChildren();
        charactersList2.transform.DestroyAllChildren();
        foreach (var character in insertedCharacters)
        {

            var go = Instantiate(IconPlacePrefab);
            // insertNo is tested before it is incremented. With 5 characters, 5/2 is 2, so indexes
            // 0, 1 and 2 go to the first list and indexes 3 and 4 to the second.
            go.transform.SetParent(insertNo > insertedCharacters.Count()/2 ? charactersList2 : charactersList1);
            insertNo++;
            var icon = go.GetComponent<CharactersSelectionPersonageIcon>();
            // Copies the loop variable so each click lambda keeps its own character.
            var temp = character;
            icon.Init(temp, () => FillDescription(temp, icon));
            // An icon is available only when achievement unlocks are off and it is among the first
            // openedCharacters.
            icon.IsAvailable = SingletonBalanceObject<GameSettings>.
                Instance.DontUnlockByAchievements && insertNo <= openedCharacters;
            IconPlaceInstances.Add(icon);
        }
    }

    /// <summary>
    /// Handles an icon click: clears the selection on every other icon and shows the character. If
    /// this icon is already selected, meaning a second click, the character goes into the first
    /// free slot and the icon is marked elected; FillSlot refuses duplicates and a full team.
    /// </summary>
    public void FillDescription(CharacterDescription character, CharactersSelectionPersonageIcon icon)
    {
        var others = IconPlaceInstances.FindAll(persIcon => persIcon != icon);
        foreach (var other in others)
        {
            other.RemoveSelection();
        }
        description.Ctor(character);
        if (icon.IsSelected && FillSlot(character, null))
        {
            icon.Elect();
        }
    }

    /// <summary>
    /// Slot-side variant: finds the icon by its character and selects it, clearing all others.
    /// </summary>
    public void FillDescription(CharacterDescription character)
    {
        
        var others = IconPlaceInstances.FindAll(persIcon => persIcon.currentCharacter != character);
        foreach (var other in others)
        {
            other.RemoveSelection();
        }
        description.Ctor(character);
        var support = IconPlaceInstances.Find(persIcon => persIcon.currentCharacter == character);
        support.Select(true);
    }

  
    /// <summary>
    /// Добавляет выбранного персонажа в первый свободный слот.
    /// Слот передавать нет необходимости, т.к. в любом случае тут найдётся пустой слот
    /// </summary>
    public bool FillSlot(CharacterDescription character, CharacterSelectionSlot concreteSlot = null)
    {
        // Once the start button has been pressed, no slot can change.
        if (disableWindow) return false;
        // AddElectedCharacter runs first, while the target slot is still empty, so the character
        // is inserted at that slot's index.
        if (AddElectedCharacter(character))
        {

            if (concreteSlot == null)
            {
                // Picks the first slot with no character, the same slot whose index
                // AddElectedCharacter used.
                var instance = SlotInstances.Find(charact => charact.currentCharacter == null);
                instance.SetCharacter(character, false);
                return true;
            }
            else
            {
                concreteSlot.SetCharacter(character, false);
                return true;
            }
        }       
        return false;
    }

    /// <summary>
    /// Handles the slot button. On an empty slot it adds the selected icon's character. On a filled
    /// slot it removes the character, un-elects its icon, and disables the start button once the
    /// team drops below MinCharactersToStart.
    /// </summary>
    public void PlusMinusClick(CharacterSelectionSlot slot)
    {
        if (disableWindow) return;
        if (slot.currentCharacter == null)
        {
            var iconUsed = IconPlaceInstances.Find(x => x.IsSelected);

            var character = iconUsed.currentCharacter;
            if (AddElectedCharacter(character))
            {
                slot.SetCharacter(character, false);
                iconUsed.Elect();
            }
        }
        else
        {
            var iconToUnelect = IconPlaceInstances.Find(x => x.currentCharacter == slot.currentCharacter);
            iconToUnelect.Unelect();
            
            electedCharacters.Remove(slot.currentCharacter);
            if (electedCharacters.Count<MinCharactersToStart)
            {
                startButton.interactable = false;
                    ColorButtonImages(startButton.colors.disabledColor);
                    var c = startButtonLabel.color;
                    startButtonLabel.color = new Color(c.r, c.g, c.b, 0.5f);
            }
            slot.RemoveCharacter();
        }
    }


    /// <summary> Добавить героя в список зафиксированных и обновить вид кнопки старта. </summary>
    bool AddElectedCharacter(CharacterDescription character)
    {
        // Refuses a character already on the team, or any character once the team is as large as
        // the unlocked slot count. Otherwise it inserts the character and enables the start button
        // when MinCharactersToStart is reached.
        if (electedCharacters.Contains(character) || electedCharacters.Count >= FreeCharacterSlotsCount)
            return false;
        electedCharacters.Insert(SlotInstances.FindIndex(charact => charact.currentCharacter == null), character);
        if (electedCharacters.Count >= MinCharactersToStart)
        {
            startButton.interactable = true;
            ColorButtonImages(Color.white);
            var c = startButtonLabel.color;
            startButtonLabel.color = new Color(c.r, c.g, c.b, 1f);
        }
        return true;
    } 
   
    public Dictionary<CharacterDescription, bool> Characters
    {
        get
        {
            var characters = new Dictionary<CharacterDescription, bool>();
            return characters;
        }
    }

    public void StartButtonClick()
    {
        // Guarded so repeated clicks or key presses start only once.
        if (startGameClicked) return;
        startGameClicked = true;
        disableWindow = true;
        if (playClickSound != null)
        {
            SoundManager.StaticPlaySound(playClickSound);
        }
        var animator = startButton.GetComponentInChildren<Animator>();
        startButton.GetComponentInChildren<Text>().text = string.Empty;
        animator.SetBool("isClicked", true);
        // Forces the animator to evaluate at once so the clip info below reflects the transition
        // just triggered; while in transition the next clip is used.
        animator.Update(0f);
        var clips = animator.IsInTransition(0) ? animator.GetNextAnimatorClipInfo(0) : animator.GetCurrentAnimatorClipInfo(0);
        // Waits for the clip length plus afterButoonClickDelay, e.g. 0.4 s + 0.1 s = 0.5 s; with
        // no clip, only the extra delay.
        StartCoroutine(DealyedStartNextScene((clips.Length > 0 ? clips[0].clip.length : 0f) + afterButoonClickDelay));
    }
    IEnumerator DealyedStartNextScene(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Loading starts now but activation is held back until the movie ends, so loading overlaps
        // the movie.
        var loadScene = SceneManager.LoadSceneAsync("world");
        loadScene.allowSceneActivation = false;
        if (!SkipIntroMovie)
        {
            Movie.SetActive(true);
            MovieTexture movie = Movie.material.mainTexture as MovieTexture;
            if (movie != null)
            {
                // Kept at z 100 during the half-second wait after stopping, then moved to z -10
                // when playback starts.
                Movie.transform.position = new Vector3(0, 0, 100);
                var audio = Movie.GetComponent<AudioSource>();
                audio.clip = movie.audioClip;
                movie.Stop();
                yield return new WaitForSeconds(0.5f);
                audio.Play();
                movie.Play();
                MovieIsPlaying = true;
                MusicManager.Instance.Mute = true;
                Movie.transform.position = new Vector3(0, 0, -10);
                // Ends when the movie finishes, or when Update sets SkipIntroMovie after any key
                // press.
                while (movie.isPlaying && !SkipIntroMovie)
                {
                    yield return null;
                }
                audio.Stop();
                movie.Stop();
                Movie.SetActive(false);                
                MusicManager.Instance.Mute = false;
            }
            else
            {
                LogModule<LogModuleConfigs.Global>.e("Movie texture not set properly");
            }
        }
        // Shows the loading screen, then releases activation and waits for the load to finish.
        LoadingScreen.Show();
        loadScene.allowSceneActivation = true;
        yield return loadScene;
    }

    void Update()
    {
        // Space or Return start the game only when enough characters are elected.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            if (electedCharacters.Count >= MinCharactersToStart)
            {
                StartButtonClick();
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonClick();
        }
        // Any key while the movie plays skips it; SkipIntroMovie then stays true.
        if (MovieIsPlaying && Input.anyKeyDown)
        {
            SkipIntroMovie = true;
        }
    }
    
    public void BackButtonClick()
    {
        // Ignored once start has been clicked.
        if (!startGameClicked)
        {
            mainMenu.EnableMainMenu(true);
        }
    }
}
