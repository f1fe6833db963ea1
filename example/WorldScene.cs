/*
 * The host's part of the world scene: the objects the session reaches, with the values Unity's
 * inspector would give them (see BootScene). The session (GameSessionControllersAggregator) is
 * woken last, as the scene's first script, once the objects it names are there. The controls'
 * persistent listeners are added as the inspector saves them.
 */
using System.Collections.Generic;
using DungeonArchitect;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class WorldScene
    {
        public const string Name = "world";

        /// <summary>Opens the world scene as Unity's Play does on an open scene: the boot objects,
        /// then this scene.</summary>
        public static void Open()
        {
            SceneManager.LoadScene(BootScene.Name);
            EngineHost.Frame();
            SceneManager.LoadScene(Name);
        }

        /// <summary>Runs frames until the session has started, clicking the loading screen away
        /// once it offers to start; false if that took more than maxFrames.</summary>
        public static bool RunUntilStarted(int maxFrames)
        {
            for (int frame = 0; frame < maxFrames; frame++)
            {
                if (R.game != null && R.game.world != null && !R.game.scheduler.IsStopped())
                    return true;
                if (frame % 50 == 49)
                    InputState.Press(KeyCode.Space);
                EngineHost.Frame();
                InputState.Release(KeyCode.Space);
            }
            return false;
        }

        /// <summary>A HUD button that blinks through the animated image on its child.</summary>
        private static Button HudButton(GameObject panel, string name)
        {
            var button = BootScene.Child<Button>(panel, name);
            BootScene.Child<RawImageAnimator>(button.gameObject, "Blink");
            return button;
        }

        public static void Build()
        {
            BootScene.BuildBalance();

            GameObject world = BootScene.Inactive("World");
            world.AddComponent<World>();
            world.AddComponent<CharacterMoveController>();
            world.AddComponent<TimeController>();
            world.SetActive(true);

            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.GetComponent<Camera>().orthographic = true;
            camera.transform.position = new Vector3(-20f, 30f, -20f);
            camera.transform.rotation = Quaternion.Euler(45f, 45f, 0f);
            new GameObject("Listener", typeof(AudioListener)).transform.SetParent(camera.transform, false);
            // The wheel zooms in to half the design size and back out to it.
            BootScene.Set(camera.AddComponent<UniqueCamera>(), ("minZoom", 0.5f), ("maxZoom", 1f));
            camera.AddComponent<UnityStandardAssets.ImageEffects.Grayscale>().enabled = false;
            camera.AddComponent<BlackfireStudio.Frost>();
            camera.AddComponent<CameraFrost>();
            camera.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionLookup>();
            camera.AddComponent<CameraLUT>().zoneLUT = new[] { null, Resources.Load<Texture2D>("UI/ColdLUT") };
            camera.AddComponent<SeeThroughSystem>();
            var light = new GameObject("Directional Light", typeof(Light)).GetComponent<Light>();
            // The ending's camera, which the end-game logo is put under.
            new GameObject("CameraFinal2", typeof(HighlightingSystem.HighlightingRenderer));

            var canvas = new GameObject("Canvas", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
            GameObject panel = BootScene.Inactive("GamePanel");
            panel.transform.SetParent(canvas.transform, false);
            // The intercom's keypad measures itself against the panel's reference resolution.
            panel.AddComponent<CanvasScaler>();
            GameObject gameLog = BootScene.Child<RectTransform>(panel, "GameLog").gameObject;
            var logScroll = BootScene.Child<ScrollRect>(gameLog, "Scroll");
            var scrolledLog = gameLog.AddComponent<ScrolledGameLog>();
            BootScene.Set(scrolledLog, ("logMessage", Resources.Load<Button>("Prefabs/LogMessage")),
                ("content", BootScene.Child<VerticalLayoutGroup>(gameLog, "Content").gameObject),
                ("posIfLogOpen", BootScene.Child<RectTransform>(panel, "LogOpenPos").gameObject),
                ("posIfLogClose", BootScene.Child<RectTransform>(panel, "LogClosePos").gameObject));
            // While the player drags the log, new lines don't scroll it down.
            BootScene.Set(logScroll.gameObject.AddComponent<EventTrigger>(), ("m_Delegates", new List<EventTrigger.Entry>
                { Trigger(EventTriggerType.BeginDrag, scrolledLog.PlayerStartScroll), Trigger(EventTriggerType.EndDrag, scrolledLog.PlayerStopScroll) }));
            GameObject fadeLog = BootScene.Child<RectTransform>(panel, "FadeLog").gameObject;
            var openLog = BootScene.Child<Image>(fadeLog, "OpenLog");
            openLog.gameObject.AddComponent<Button>().targetGraphic = openLog;
            BootScene.Set(fadeLog.AddComponent<FadeGameLog>(), ("logMessage", Resources.Load<Button>("Prefabs/LogMessage")),
                ("content", BootScene.Child<VerticalLayoutGroup>(fadeLog, "Content").gameObject));
            BootScene.Set(BootScene.Child<GameTimeUI>(panel, "GameTime"), ("time", BootScene.Child<Text>(panel, "GameTimeText")), ("withMinutes", true));
            BootScene.Child<Image>(BootScene.Child<PauseButtonUI>(panel, "PauseButton").gameObject, "Icon");
            // The compass slides to the screen edge that faces north as the camera turns.
            BootScene.Set(BootScene.Child<CompassUI>(panel, "Compass"), ("moveDuration", 0.2f), ("borderOffset", 40f));
            // The arrow at the screen edge that the mouse scrolls the camera toward.
            BootScene.Child<ArrowEdge>(panel, "ArrowEdge");
            GameObject devPanel = BootScene.Child<RectTransform>(panel, "DevPanel").gameObject;
            devPanel.SetActive(false);
            GameObject console = BootScene.Child<RectTransform>(devPanel, "Console").gameObject;
            GameObject stats = BootScene.Child<RectTransform>(devPanel, "Stats").gameObject;
            stats.SetActive(false);
            GameObject lightPanel = BootScene.Child<RectTransform>(devPanel, "Light").gameObject;
            lightPanel.SetActive(false);
            BootScene.Set(devPanel.AddComponent<DevConsoleUI>(), ("console", console), ("statsPanel", stats), ("lightPanel", lightPanel),
                ("svnText", BootScene.Child<Text>(devPanel, "Svn")), ("gitText", BootScene.Child<Text>(devPanel, "Git")),
                ("logsScroller", BootScene.Scroller(console)), ("logCellSize", 20f),
                ("logElementPrefab", Resources.Load<ReporterUILogElement>("Prefabs/ReporterLogElement")),
                ("detailsToggle", BootScene.Child<Toggle>(console, "Details")), ("detailsText", BootScene.Child<Text>(console, "DetailsText")));
            devPanel.AddComponent<QuestDebugListUI>();
            GameObject cheatPanel = BootScene.Child<RectTransform>(devPanel, "CheatPanel").gameObject;
            BootScene.Set(cheatPanel.AddComponent<CheatPanelUI>(), ("cheatPanel", cheatPanel), ("panel", BootScene.Child<RectTransform>(cheatPanel, "Buttons")),
                ("allItems", Resources.Load<AllItemsList>("World/AllItems")), ("allMadnesses", Resources.Load<Balance.MadnessManagerConfig>("World/MadnessManager")));
            // The dev panel's controls: the console's time buttons and commands, the quest list's
            // anomaly buttons, the cheat panel's.
            var devConsole = devPanel.GetComponent<DevConsoleUI>();
            foreach (UnityAction time in new UnityAction[] { devConsole.timeX01, devConsole.timeX05, devConsole.timeX1, devConsole.timeX2, devConsole.timeX5, devConsole.timeX10 })
                Control(console, time.Method.Name, time);
            UnityEventTools.AddPersistentListener(BootScene.Child<Toggle>(console, "GodMode").onValueChanged, devConsole.SetGodMode);
            UnityEventTools.AddPersistentListener(BootScene.Child<Toggle>(console, "FastTasks").onValueChanged, devConsole.SetFastTasks);
            Control(console, "Obstacles", devConsole.AddRemoveAllObstacles);
            Control(console, "Roofs", devConsole.RemoveAllRoofs);
            Control(console, "NextZone", devConsole.ToNextZone);
            Control(console, "FinalZone", devConsole.ToFinalZone);
            Control(console, "Hide", devConsole.HideConsole);
            Control(console, "StatsButton", devConsole.ShowHideStatsPanel);
            Control(console, "LightButton", devConsole.ShowHideLightPanel);
            Control(stats, "ResetStats", devConsole.ResetStats);
            var quests = devPanel.GetComponent<QuestDebugListUI>();
            Control(devPanel, "AddAnomaly", quests.AddAnomaly);
            Control(devPanel, "SubAnomaly", quests.SubAnomaly);
            Control(devPanel, "PrintQuests", quests.OnPrint);
            var cheats = cheatPanel.GetComponent<CheatPanelUI>();
            Control(devPanel, "Cheats", cheats.OpenClose);
            Control(cheatPanel, "Effects", cheats.AddEffectClick);
            Control(cheatPanel, "Items", cheats.AddItemClick);
            Control(cheatPanel, "Madness", cheats.AddMadnessClick);
            Control(cheatPanel, "Anabiosis", cheats.Anabiosis);
            Control(cheatPanel, "Die", cheats.Die);
            Control(cheatPanel, "Close", cheats.Close);
            BootScene.Set(panel.AddComponent<GamePanel>(),
                ("devPanel", devPanel),
                ("gameLogOpened", gameLog.GetComponent<ScrolledGameLog>()),
                ("targetTask", BootScene.Child<TargetTaskUI>(panel, "TargetTask")),
                ("activePauseLabel", BootScene.Child<RectTransform>(panel, "ActivePauseLabel").gameObject),
                ("snowCanvas", BootScene.Child<RectTransform>(panel, "SnowCanvas").gameObject),
                ("normalSnapshot", new AudioMixerSnapshot()),
                ("muteSnapshot", new AudioMixerSnapshot()),
                ("startShapshot", new AudioMixerSnapshot()),
                ("ZoneTransitionBlizzard", Resources.Load<GameObject>("Prefabs/ZoneTransitionBlizzard")),
                ("gamesOverUI", Resources.Load<GameOverUI>("Prefabs/GameOver")),
                ("navigationObject", new GameObject("Navigation")),
                ("locatorsParent", BootScene.Child<RectTransform>(panel, "Locators")),
                ("drum", BootScene.Child<DrumOfCharactersUINew>(panel, "Drum")),
                ("madnessAppearance", Resources.Load<MadnessIconBigUI>("Prefabs/MadnessAppearance")),
                ("inventoryButton", HudButton(panel, "InventoryButton")),
                ("toolWindowButton", HudButton(panel, "ToolWindowButton")),
                ("frostImage", BootScene.Child<Image>(panel, "Frost")),
                ("AnomalyWarningImage", BootScene.Child<Image>(panel, "AnomalyWarning")));
            Control(panel, "DevButton", panel.GetComponent<GamePanel>().ShowDevPanel);
            Control(panel, "MenuButton", panel.GetComponent<GamePanel>().ShowInGameMenuClick);
            // The HUD inventory button's click, as the scene sets it.
            panel.GetComponent<GamePanel>().InventoryButton.onClick.AddListener(panel.GetComponent<GamePanel>().ShowInventory);
            // The selected hero's exchange buttons gather round the inventory button.
            BootScene.Child<UnityEngine.UI.Extensions.RadialLayout>(panel.GetComponent<GamePanel>().InventoryButton.gameObject, "ExchangeButtons");
            BootScene.Set(panel.GetComponentInChildren<DrumOfCharactersUINew>(true), ("buttonPrefab", Resources.Load<CharacterIconControlUI>("Prefabs/CharacterIcon")));
            // The tools window waits, closed, under the panel; its "done" animation plays a clip.
            ToolsWindow toolsWindow = Object.Instantiate(Resources.Load<ToolsWindow>("Prefabs/ToolsWindow"), panel.transform);
            toolsWindow.gameObject.SetActive(false);
            BootScene.Set(panel.GetComponent<GamePanel>(), ("toolsWindow", toolsWindow));
            var repaired = new AnimatorOverrideController();
            repaired["Idle"] = new AnimationClip { name = "Idle", length = 0.5f };
            Animator repairedAnimator = toolsWindow.transform.Find("Repair/Done").GetComponent<Animator>();
            repairedAnimator.runtimeAnimatorController = repaired;
            repairedAnimator.Play("Idle");
            panel.SetActive(true);

            GameObject dungeon = BootScene.Inactive("Dungeon");
            var arcticBase = dungeon.AddComponent<ArcticBaseDungeon>();
            dungeon.AddComponent<ArcticBaseDungeonBuilder>();
            BootScene.Set(dungeon.AddComponent<ArcticBasePostBuilder>(), ("predfinedObjects", new List<GameObject>()));
            dungeon.SetActive(true);

            new GameObject("Cheats", typeof(CheatManager));

            // The camera window: the selected hero may stray a tenth of the view from its centre
            // before the camera follows it.
            GameObject input = BootScene.Inactive("InputController");
            BootScene.Set(input.AddComponent<InputController>(), ("directionalLight", light), ("intensityChangeValue", 0.01f),
                ("isClickedOnSamePosDistance", 100f),
                ("cameraWindowMin", new Vector2(-0.1f, -0.1f)), ("cameraWindowMax", new Vector2(0.1f, 0.1f)));
            input.SetActive(true);

            // The start windows, with the tutorial as their provider (its prefab kept inactive).
            GameObject prefabs = BootScene.Inactive("Prefabs");
            GameObject providers = BootScene.Child<StartWindowProviders>(prefabs, "StartWindowProviders").gameObject;
            BootScene.Set(providers.AddComponent<TutorialController>(), ("tutorialActionPlayersPrefab", BootScene.Child<TutorialActionPlayers>(prefabs, "TutorialActionPlayers")));
            GameObject startWindows = BootScene.Inactive("StartWindows");
            BootScene.Set(startWindows.AddComponent<StartWindowsController>(), ("startWindowProvidersPrefab", providers.GetComponent<StartWindowProviders>()));
            startWindows.SetActive(true);

            GameObject session = BootScene.Inactive("GameSession");
            session.AddComponent<GameSessionControllersAggregator>().Dungeon = arcticBase;
            session.SetActive(true);

            // The selected hero's panel joins the session's clock when it wakes.
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/CharacterPanel")).transform.SetParent(panel.transform, false);
        }

        /// <summary>An event trigger's entry that calls the method, as the inspector saves it.</summary>
        private static EventTrigger.Entry Trigger(EventTriggerType id, UnityAction call)
        {
            var entry = new EventTrigger.Entry { eventID = id };
            UnityEventTools.AddVoidPersistentListener(entry.callback, call);
            return entry;
        }

        /// <summary>A button whose click calls the method, as the inspector saves it.</summary>
        private static void Control(GameObject parent, string name, UnityAction call)
        {
            UnityEventTools.AddPersistentListener(BootScene.Child<Button>(parent, name).onClick, call);
        }
    }
}
