/*
 * The start: loads the boot scene and runs the frame loop until the game asks for its next scene
 * (or quits, or a minute of frames has passed). The player's data folder is the game's shipped
 * Data, copied beside this program, unless UNITY_DATA_PATH names another.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            if (Environment.GetEnvironmentVariable("UNITY_DATA_PATH") == null)
                Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Data"));

            string nextScene = null;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != BootScene.Name)
                    nextScene = scene.name;
            };
            EngineHost.RegisterScene(BootScene.Name, BootScene.Build);
            EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
            SceneManager.LoadScene(BootScene.Name);

            int frames = 0;
            while (nextScene == null && frames < 3000 && EngineHost.Run(1) == 1)
                frames++;
            Console.WriteLine(nextScene != null ? "Next scene: " + nextScene : "No next scene after " + frames + " frames");
            return nextScene != null ? 0 : 1;
        }
    }
}
