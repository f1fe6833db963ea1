using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Unity runs every script on one main thread, and the logger keeps the first thread that
    /// touches it as that thread; so every test body runs here, on one thread kept for the whole
    /// test run, starting from a fresh scene. The player's data is the game's shipped Data, its
    /// saved files go to a folder of this run's own.
    /// </summary>
    public static class MainThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static MainThread()
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", System.IO.Path.Combine(AppContext.BaseDirectory, "Data"));
            Environment.SetEnvironmentVariable("UNITY_PLAYER_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Game.Tests-" + Environment.ProcessId));
            new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "Unity main thread" }.Start();
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        EngineHost.Reset();
                        body();
                    }
                    catch (Exception e)
                    {
                        failure = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }
    }
}
