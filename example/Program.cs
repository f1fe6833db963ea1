/*
 * The start: loads the boot scene and runs the frame loop until the game asks for its next scene
 * (or quits, or a minute of frames has passed). With the argument "world" it opens the world
 * scene as Unity's Play does on an open scene: the boot objects, then the world scene; it runs
 * until the world is built and some in-game hours have passed. The player's data folder is the
 * game's shipped Data, copied beside this program, unless UNITY_DATA_PATH names another.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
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
            EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
            if (args.Length > 0 && args[0] == WorldScene.Name)
                return RunWorld();
            SceneManager.LoadScene(BootScene.Name);

            int frames = 0;
            while (nextScene == null && frames < 3000 && EngineHost.Run(1) == 1)
                frames++;
            Console.WriteLine(nextScene != null ? "Next scene: " + nextScene : "No next scene after " + frames + " frames");
            return nextScene != null ? 0 : 1;
        }

        /// <summary>Runs until the world has started and six in-game hours have passed.</summary>
        private static int RunWorld()
        {
            WorldScene.Open();
            bool done = WorldScene.RunUntilStarted(3000);
            for (int frame = 0; done && frame < 3000 && R.game.env.InGameTime.TotalHours < 6; frame++)
                EngineHost.Frame();
            done = done && R.game.env.InGameTime.TotalHours >= 6;
            if (done)
            {
                Console.WriteLine("Seed " + R.Seed + ", zones: " + string.Join(", ", R.game.world.ZoneEntities.Select(z => z.Shape.config.name))
                    + ", props: " + R.game.world.AllProps.Count() + ", with tasks: " + R.game.world.AllProps.Count(p => p.Tasks.Any()));
                Console.WriteLine(R.game.world.PrintInfo());
                Console.WriteLine("Heroes: " + string.Join(", ", R.game.world.squad.Heroes.Select(h => h.Description.name)));
            }
            Console.WriteLine(done ? "World running, in-game time " + R.game.env.InGameTime : "The world did not start");
            return done ? 0 : 1;
        }
    }
}
