/*
 * Tests of zone progression, each built on WorldSessionTests.StartWorld. NextZone moves to the
 * second zone within the running world. SetFinalZone instead reloads the whole scene, so these
 * tests wait for R.game to become a new object before checking the reloaded state. Every test
 * clears the saved world in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Zone progression: the next zone within the world, the final zones by reloading it.</summary>
    public class ZoneProgressionTests
    {
        /// <summary>
        /// Checks done before each frame and stops when it holds or after maxFrames frames,
        /// whichever comes first. It never fails by itself, so callers assert the outcome
        /// afterwards.
        /// </summary>
        private static void RunUntil(Func<bool> done, int maxFrames = 3000)
        {
            for (int frame = 0; frame < maxFrames && !done(); frame++)
                EngineHost.Frame();
        }

        /// <summary>Runs frames until the world scene has loaded again and its session started.</summary>
        private static void RunUntilReloaded()
        {
            var old = R.game;
            var log = new List<string>();
            // Keeps only the first six lines of each stack trace, split on the newline character,
            // so the failure message stays short.
            Logger.OnLogEventDelegate collect = (ref LogEvent e) => log.Add(e.message + " " + string.Join(" | ", e.stackTrace.Split((char)10).Take(6)));
            Logger.OnLogEvent += collect;
            // Waits up to 300 frames for R.game to become a new object, then up to the start limit
            // for the new session. The collected log becomes the assertion message.
            RunUntil(() => !ReferenceEquals(R.game, old), 300);
            Assert.True(WorldScene.RunUntilStarted(3000), string.Join("\n", log));
            Logger.OnLogEvent -= collect;
        }

        [Fact]
        public void DevConsoleNextZoneMovesTheSquadToTheNextZoneAndSaves()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    var first = R.game.world.CurrentZone;
                    DevConsoleUI.NextZone();
                    // The zone change happens over several frames, so the test waits for
                    // CurrentZone to differ before expecting the second zone and a written save.
                    RunUntil(() => R.game.world.CurrentZone != first);
                    Assert.Same(R.game.world.ZoneEntities[1], R.game.world.CurrentZone);
                    Assert.True(GameSessionControllersAggregator.SaveExist);
                }
                finally
                {
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        [Fact]
        public void ASaveDuringTheZoneTransitionStillEndsItAndUnlocksTheKeys()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    var panel = SceneObj<GamePanel>.SceneInstance;
                    var first = R.game.world.CurrentZone;
                    DevConsoleUI.NextZone();
                    // Three frames are enough to be inside the transition, which the next
                    // assertion confirms before the save is made in the middle of it.
                    RunUntil(() => false, 3);
                    Assert.True(panel.NextZoneTransition);
                    GameSessionControllersAggregator.Save();
                    // Waits for both conditions, because the zone can change before the transition
                    // flag clears. Afterwards the transition must have ended and the keys must be
                    // unlocked.
                    RunUntil(() => R.game.world.CurrentZone != first && !panel.NextZoneTransition);
                    Assert.Same(R.game.world.ZoneEntities[1], R.game.world.CurrentZone);
                    Assert.False(panel.NextZoneTransition);
                    Assert.False(panel.LockedKeys);
                }
                finally
                {
                    B.gameSettings.cheats.softGodMode = false;
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        [Fact]
        public void SetFinalZoneTaskActionReloadsTheWorldInTheFinalZoneWithTheSquadThenTheAlienShip()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    // As in a game begun from the main menu, the reloaded world takes the squad from the save.
                    typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, true);
                    var gate = R.game.world.CurrentZone.Blockers.First();
                    // Runs the task action directly on the current zone's first blocker, which
                    // triggers the reload into the final zone.
                    new Balance.SetFinalZone().Action(gate);
                    RunUntilReloaded();
                    Assert.True(R.game.world.isCurrentZoneFinal);
                    Assert.False(R.game.world.isCurrentZoneAlienShip);
                    Assert.True(R.game.Dungeon.wasLoaded);
                    Assert.Equal(new[] { "Anna", "Boris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                    Assert.All(R.game.world.squad.Heroes, h => Assert.NotNull(h.Instance));

                    // From the final zone, the next final zone is the alien ship (the dev console's ToFinalZone call).
                    SceneObj<GamePanel>.SceneInstance.SetFinalZone(null, false);
                    RunUntilReloaded();
                    Assert.True(R.game.world.isCurrentZoneAlienShip);
                }
                finally
                {
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
