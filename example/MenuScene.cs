/*
 * The host's part of the main menu scene ("MainMenuScene"): the logo splashes, the main menu with
 * its difficulty panel, the team selection screen, and the prefabs these objects refer to (the
 * brightness menu, the character icon and slot; the credits are the shipped Prefabs/Credits, the
 * options window the world's Prefabs/InGameMenu), with only the children the code looks up. The
 * prefabs are kept under an inactive root, as assets are not part of the running scene;
 * Instantiate gives active copies of them. The heroes shown in the team selection are the scene's
 * character preset, the world's hero data (the last one unlocked by the achievement that also
 * opens the third slot).
 * As when Unity loads a scene, each object's fields are set before it wakes, and its controls'
 * persistent listeners are added as the inspector saves them.
 */
using System.Collections.Generic;
using Balance;
using UnityEngine;
using static Example.BootScene;
using UnityEditor.Events;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Example
{
    public static class MenuScene
    {
        public const string Name = "MainMenuScene";

        /// <summary>The heroes of the scene's character preset (World/TeamHeroes).</summary>
        public static readonly string[] Heroes = { "Anna", "Boris", "Chris", "Dana" };

        public static void Build()
        {
            GameObject prefabs = Inactive("Prefabs");
            GameObject menuRoot = Inactive("MainMenu");
            menuRoot.AddComponent<Canvas>();

            // The main menu.
            GameObject background = Child<RectTransform>(menuRoot, "Background").gameObject;
            GameObject menuObject = Child<RectTransform>(menuRoot, "Menu").gameObject;
            GameObject selectionObject = Child<RectTransform>(menuRoot, "CharacterSelection").gameObject;
            GameObject difficulty = Child<RectTransform>(menuObject, "Difficulty").gameObject;
            ButtonChangeDifficulty challenge = DifficultyButton(difficulty, "Challenge"), adventure = DifficultyButton(difficulty, "Adventure");
            challenge.ButtonDifficultyInverse = adventure;
            adventure.ButtonDifficultyInverse = challenge;
            var selection = selectionObject.AddComponent<SceneCharactersSelection>();
            var menu = menuObject.AddComponent<MainMenuScene>();
            Set(menu,
                ("background", Child<Image>(menuObject, "Background")),
                ("backgroundObjects", background),
                ("continueButton", MenuButton(menuObject, "Continue")),
                ("newGameButton", MenuButton(menuObject, "NewGame")),
                ("tutorialButton", MenuButton(menuObject, "Tutorial")),
                ("optionsButton", MenuButton(menuObject, "Options")),
                ("creditsButton", MenuButton(menuObject, "Credits")),
                ("quitButton", MenuButton(menuObject, "Quit")),
                ("startGameChallengeButton", challenge),
                ("startGameAdventureButton", adventure),
                ("ingameMenuPrefab", Resources.Load<InGameMenuUI>("Prefabs/InGameMenu")),
                ("CharacterSelectionUI", selectionObject),
                ("interfaceInTeamSelectionScene", selection),
                ("difficulty", difficulty),
                ("messageUnlocked3rdPersonage", Child<RectTransform>(menuObject, "Unlocked3rdPersonage").gameObject),
                ("additionalCanvas", Child<Canvas>(menuRoot, "AdditionalCanvas").gameObject),
                ("backBlock", Child<Image>(menuRoot, "BackBlock").gameObject),
                ("creditsPrefab", Resources.Load<GameObject>("Prefabs/Credits")),
                ("RevisionVersionText", Child<Text>(menuObject, "RevisionVersion")),
                ("clickSound", Resources.Load<AudioClip>("Audio/Click")),
                ("selectSound", Resources.Load<AudioClip>("Audio/Select")),
                ("normalSnapshot", new AudioMixerSnapshot()));

            // The team selection.
            GameObject startButton = Child<CustomButton>(selectionObject, "StartButton").gameObject;
            GameObject startAnimation = Child<Image>(startButton, "Animation").gameObject;
            Animator startAnimator = startAnimation.AddComponent<Animator>();
            var startController = new AnimatorOverrideController();
            startController["Idle"] = new AnimationClip { name = "Idle", length = 0.5f };
            startAnimator.runtimeAnimatorController = startController;
            startAnimator.Play("Idle");
            GameObject movie = Child<RectTransform>(selectionObject, "IntroMovie").gameObject;
            movie.AddComponent<AudioSource>();
            movie.AddComponent<MeshRenderer>().material.mainTexture = new MovieTexture();
            Set(selection,
                ("charactersPreset", Resources.Load<CharactersPreset>("World/TeamHeroes")),
                ("UnlockAchievement3rdCharacter", Resources.Load<Achievement>("Achievements/Unlock3rdCharacter")),
                ("mainMenu", menu),
                ("description", Description(selectionObject, prefabs)),
                ("gameSettings", Resources.Load<GameSettings>("Settings/GameSettings")),
                ("IconPlacePrefab", IconPlace(prefabs)),
                ("FullLengthIconPlacePrefab", Slot(prefabs)),
                ("charactersList1", Child<RectTransform>(selectionObject, "CharactersList1").gameObject),
                ("charactersList2", Child<RectTransform>(selectionObject, "CharactersList2").gameObject),
                ("selectedCharactersList", Child<RectTransform>(selectionObject, "SelectedCharacters").gameObject),
                ("startButton", startButton.GetComponent<CustomButton>()),
                ("Movie", movie.GetComponent<MeshRenderer>()),
                ("startButtonLabel", Child<Text>(startAnimation, "Label")));
            UnityEventTools.AddPersistentListener(startButton.GetComponent<CustomButton>().onClick, selection.StartButtonClick);
            Button backButton = Child<Button>(selectionObject, "BackButton");
            Caption(backButton.gameObject, "Label", "menu_Back");
            UnityEventTools.AddPersistentListener(backButton.onClick, selection.BackButtonClick);

            // The splashes, then the brightness menu on the first launch, then the menu.
            GameObject logo = Inactive("Logo");
            GameObject intro = Child<RectTransform>(logo, "Intro").gameObject;
            intro.AddComponent<MeshRenderer>().material.mainTexture = new MovieTexture();
            intro.AddComponent<AudioSource>();
            intro.AddComponent<MovieTexturePlayOnEnable>().OnMovieEnd = new UnityEngine.Events.UnityEvent();
            Set(logo.AddComponent<LogoScene>(),
                ("NextScene", menuRoot),
                ("Splashes", new List<LogoScene.SplashSettings>
                {
                    new LogoScene.SplashSettings { Splash = Child<Image>(logo, "Logo").gameObject },
                    new LogoScene.SplashSettingsMovie { Splash = intro },
                }),
                ("BrightnessSettings", Brightness(prefabs)),
                ("changeMusic", Resources.Load<AudioClip>("Audio/IdleMusic")));

            selectionObject.SetActive(false);
            menuRoot.SetActive(true);
            logo.SetActive(true);
        }

        private static ButtonWithBrackets MenuButton(GameObject parent, string name)
        {
            GameObject button = Child<RectTransform>(parent, name).gameObject;
            var component = button.AddComponent<ButtonWithBrackets>();
            Set(component,
                ("leftBracket", Child<Image>(button, "LeftBracket")),
                ("rightBracket", Child<Image>(button, "RightBracket")),
                ("layout", button.AddComponent<HorizontalLayoutGroup>()),
                ("caption", Caption(button, "Caption", "menu_" + name)),
                ("content", Child<CanvasGroup>(button, "Content").gameObject));
            return component;
        }

        private static ButtonChangeDifficulty DifficultyButton(GameObject parent, string name)
        {
            GameObject button = Child<RectTransform>(parent, name).gameObject;
            var component = button.AddComponent<ButtonChangeDifficulty>();
            component.nameDifficulty = Caption(button, "Name", "difficulty_" + name);
            component.descriptionDifficulty = Caption(button, "Description", "difficulty_" + name + "_description");
            component.header = Child<RectTransform>(button, "Header").gameObject;
            return component;
        }

        /// <summary>A caption that shows the text of its key in the current language.</summary>
        private static Text Caption(GameObject parent, string name, string key)
        {
            var caption = Child<TranslateText>(parent, name);
            Set(caption, ("localizationKey", key));
            return caption.GetComponent<Text>();
        }

        private static BrightnessMenu Brightness(GameObject prefabs)
        {
            GameObject window = Child<RectTransform>(prefabs, "BrightnessMenu").gameObject;
            var menu = window.AddComponent<BrightnessMenu>();
            menu.brightOptions = Child<RectTransform>(window, "BrightOptions").gameObject;
            menu.brightBack = Child<Image>(window, "BrightBack").gameObject;
            menu.brightness = Child<Slider>(menu.brightOptions, "Brightness");
            menu.brightness.maxValue = 10;
            UnityEventTools.AddVoidPersistentListener(menu.brightness.onValueChanged, menu.BrightnessChanged);
            UnityEventTools.AddPersistentListener(Child<Button>(window, "Apply").onClick, menu.BrightnessApply);
            UnityEventTools.AddPersistentListener(Child<Button>(window, "Close").onClick, menu.BrightnessCloseClicked);
            return menu;
        }

        private static GameObject IconPlace(GameObject prefabs)
        {
            GameObject place = Child<RectTransform>(prefabs, "IconPlace").gameObject;
            place.AddComponent<UniversalTooltip>();
            Child<DragableObject>(place, "Drag");
            Set(place.AddComponent<CharactersSelectionPersonageIcon>(),
                ("icon", Child<Image>(place, "Icon")),
                ("padlockIcon", Child<Image>(place, "Padlock").gameObject),
                ("selected", Child<Image>(place, "Selected").gameObject),
                ("back", Child<Image>(place, "Back")),
                ("button", Child<Button>(place, "Button")));
            return place;
        }

        private static GameObject Slot(GameObject prefabs)
        {
            GameObject slot = Child<RectTransform>(prefabs, "FullLengthIconPlace").gameObject;
            slot.AddComponent<UniversalTooltip>();
            Set(slot.AddComponent<CharacterSelectionSlot>(),
                ("characterName", Child<TranslateText>(slot, "Name")),
                ("characterImage", Child<Image>(slot, "Character")),
                ("characterImageLight", Child<Image>(slot, "CharacterLight")),
                ("characterImageFree", Child<Image>(slot, "Free")),
                ("characterImageLocked", Child<Image>(slot, "Locked")),
                ("selectButton", Child<CustomButton>(slot, "SelectButton")),
                ("characterButton", Child<Button>(slot, "CharacterButton")),
                ("padlock", Child<Image>(slot, "Padlock")),
                ("light", Child<Image>(slot, "Light").gameObject));
            return slot;
        }

        private static BioStartWindowUI Description(GameObject parent, GameObject prefabs)
        {
            GameObject window = Child<RectTransform>(parent, "Description").gameObject;
            GameObject pin = Child<RectTransform>(prefabs, "PerkPin").gameObject;
            var pinPrefab = pin.AddComponent<PerkPinUI>();
            Set(pinPrefab, ("pinOn", Child<Image>(pin, "On")), ("pinOff", Child<Image>(pin, "Off")));
            var bio = window.AddComponent<BioStartWindowUI>();
            Set(bio,
                ("characterIcon", Child<Image>(window, "Icon")),
                ("specialIcon", Child<Image>(window, "Special")),
                ("bioCaption", Child<TranslateText>(window, "Caption")),
                ("bioText", Child<TranslateText>(window, "Bio")),
                ("runPerk", Perk(window, "Run", pinPrefab)),
                ("walkPerk", Perk(window, "Walk", pinPrefab)),
                ("coldPerk", Perk(window, "Cold", pinPrefab)),
                ("ItemPlaces", new Image[0]),
                ("AmountPlaces", new Image[0]));
            return bio;
        }

        private static CharacterPerkBioUI Perk(GameObject parent, string name, PerkPinUI pinPrefab)
        {
            GameObject perk = Child<RectTransform>(parent, name).gameObject;
            var component = perk.AddComponent<CharacterPerkBioUI>();
            Set(component, ("pinContainer", Child<RectTransform>(perk, "Pins").gameObject), ("pinsCount", 3), ("pinPrefab", pinPrefab));
            return component;
        }
    }
}
