/*
 * The host's part of the world scene: the objects the session reaches, with the values Unity's
 * inspector would give them (see BootScene). The session (GameSessionControllersAggregator) is
 * woken last, as the scene's first script, once the objects it names are there.
 */
using System.Collections.Generic;
using DungeonArchitect;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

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
            camera.AddComponent<UniqueCamera>();
            var light = new GameObject("Directional Light", typeof(Light)).GetComponent<Light>();

            var canvas = new GameObject("Canvas", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
            GameObject panel = BootScene.Inactive("GamePanel");
            panel.transform.SetParent(canvas.transform, false);
            GameObject gameLog = BootScene.Inactive("GameLog");
            gameLog.transform.SetParent(panel.transform, false);
            BootScene.Set(panel.AddComponent<GamePanel>(),
                ("gameLogOpened", gameLog.AddComponent<ScrolledGameLog>()),
                ("startShapshot", new AudioMixerSnapshot()),
                ("normalSnapshot", new AudioMixerSnapshot()),
                ("navigationObject", new GameObject("Navigation")),
                ("locatorsParent", BootScene.Child<RectTransform>(panel, "Locators")),
                ("drum", BootScene.Child<DrumOfCharactersUINew>(panel, "Drum")));
            BootScene.Set(panel.GetComponentInChildren<DrumOfCharactersUINew>(true), ("buttonPrefab", Resources.Load<CharacterIconControlUI>("Prefabs/CharacterIcon")));
            panel.SetActive(true);

            GameObject dungeon = BootScene.Inactive("Dungeon");
            var arcticBase = dungeon.AddComponent<ArcticBaseDungeon>();
            dungeon.AddComponent<ArcticBaseDungeonBuilder>();
            BootScene.Set(dungeon.AddComponent<ArcticBasePostBuilder>(), ("predfinedObjects", new List<GameObject>()));
            dungeon.SetActive(true);

            GameObject input = BootScene.Inactive("InputController");
            BootScene.Set(input.AddComponent<InputController>(), ("directionalLight", light), ("intensityChangeValue", 0.01f),
                ("isClickedOnSamePosDistance", 100f));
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
        }
    }
}
