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

            var camera = new GameObject("Main Camera", typeof(Camera), typeof(UniqueCamera)) { tag = "MainCamera" };
            new GameObject("Listener", typeof(AudioListener)).transform.SetParent(camera.transform, false);

            GameObject panel = BootScene.Inactive("GamePanel");
            panel.AddComponent<UnityEngine.UI.CanvasScaler>();
            GameObject gameLog = BootScene.Inactive("GameLog");
            gameLog.transform.SetParent(panel.transform, false);
            BootScene.Set(panel.AddComponent<GamePanel>(),
                ("gameLogOpened", gameLog.AddComponent<ScrolledGameLog>()),
                ("startShapshot", new AudioMixerSnapshot()),
                ("navigationObject", new GameObject("Navigation")),
                ("locatorsParent", BootScene.Child<RectTransform>(panel, "Locators")),
                ("drum", BootScene.Child<DrumOfCharactersUINew>(panel, "Drum")),
                ("inventoryButton", HudButton(panel, "InventoryButton")),
                ("toolWindowButton", HudButton(panel, "ToolWindowButton")));
            BootScene.Set(panel.GetComponentInChildren<DrumOfCharactersUINew>(true), ("buttonPrefab", Resources.Load<CharacterIconControlUI>("Prefabs/CharacterIcon")));
            panel.SetActive(true);

            GameObject input = BootScene.Inactive("InputController");
            BootScene.Set(input.AddComponent<InputController>(), ("directionalLight", new GameObject("Directional Light").AddComponent<Light>()));
            input.SetActive(true);

            GameObject dungeon = BootScene.Inactive("Dungeon");
            var arcticBase = dungeon.AddComponent<ArcticBaseDungeon>();
            dungeon.AddComponent<ArcticBaseDungeonBuilder>();
            BootScene.Set(dungeon.AddComponent<ArcticBasePostBuilder>(), ("predfinedObjects", new List<GameObject>()));
            dungeon.SetActive(true);

            GameObject session = BootScene.Inactive("GameSession");
            session.AddComponent<GameSessionControllersAggregator>().Dungeon = arcticBase;
            session.SetActive(true);
        }
    }
}
