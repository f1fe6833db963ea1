/*
 * Tests for the world session that start the world scene the way a direct start does and then
 * drive it frame by frame through EngineHost. StartWorld and AssertStarts are shared with
 * ZoneProgressionTests. Layout turns the generated buildings, rooms and props into one string, so
 * two worlds can be compared for equality. Each test runs inside MainThread.Run. Tests that touch
 * shared state undo it in finally: a prop asset, the seed, or the saved world.
 */
using System;
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world session as the world scene joins it: generation, the clock, save and
    /// continue, the story.</summary>
    public class WorldSessionTests
    {
        /// <summary>Opens the world scene with the shipped world data, as a direct start does, and
        /// runs it until the session has started.</summary>
        internal static void StartWorld(uint seed = 1001)
        {
            // Clears the main menu, tutorial and character-selection flags through reflection, so
            // that values left by an earlier test cannot make the scene behave as if it was
            // entered from one of those scenes.
            typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, false);
            typeof(MainMenuScene).GetProperty("TutorialSelected").SetValue(null, false);
            typeof(SceneCharactersSelection).GetProperty("FromSceneCharactersSelection").SetValue(null, false);
            MainMenuScene.isEasyMode = false;
            EngineHost.RegisterScene(BootScene.Name, BootScene.Build);
            EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
            // The seed is set after Open but before any frame runs, so it is already in place for
            // the frames that AssertStarts runs.
            WorldScene.Open();
            B.ABC.Seed = seed;
            AssertStarts();
        }

        /// <summary>Runs the world scene until its session has started; the game's log tells why
        /// not.</summary>
        private static void AssertStarts()
        {
            var log = new System.Collections.Generic.List<string>();
            // Collects every log message with its stack trace while the scene runs, so a failed
            // start reports the game's own errors as the assertion message.
            Logger.OnLogEventDelegate collect = (ref LogEvent e) => log.Add(e.message + " " + e.stackTrace);
            Logger.OnLogEvent += collect;
            try
            {
                Assert.True(WorldScene.RunUntilStarted(3000), string.Join("\n", log));
            }
            finally
            {
                // Removing the handler in finally stops it from staying attached to the logger and
                // collecting messages into later tests, even when the assertion throws.
                Logger.OnLogEvent -= collect;
            }
        }

        /// <summary>
        /// Builds a signature of the generated world. Buildings are separated by "|". Each building
        /// is its offset, then ":", then its rooms separated by ";". Each room is its tag name,
        /// "@", its border points written as "x y" and separated by commas, then its props in
        /// brackets as "name position". Equal strings mean the same geometry and placement.
        /// </summary>
        internal static string Layout()
        {
            var world = R.game.world;
            return string.Join("|", world.ZoneEntities.SelectMany(z => z.Buildings).Select(b =>
                b.Shape.Offset + ":" + string.Join(";", b.Rooms.Select(r => r.Tag.name + "@" + string.Join(",", r.Shape.border.points.Select(p => p.x + " " + p.y))
                    + "[" + string.Join(",", r.Props.Select(p => p.Props.name + " " + p.Position)) + "]"))));
        }

        /// <summary>Runs frames until the world scene has been loaded again and its new session has
        /// started.</summary>
        internal static void RunUntilReloaded()
        {
            var old = R.game;
            // Stops as soon as R.game is a different object, which marks the new session, or after
            // 100 frames at most.
            for (int frame = 0; frame < 100 && ReferenceEquals(R.game, old); frame++)
                EngineHost.Frame();
            AssertStarts();
        }

        internal static void RunGameSeconds(double seconds)
        {
            // The target is measured from the current session time, so repeated calls each add the
            // given number of seconds. The 10000-frame cap ends the loop even if the clock never
            // advances.
            double end = R.game.env.TimeSinceStartInSec + seconds;
            for (int frame = 0; frame < 10000 && R.game.env.TimeSinceStartInSec < end; frame++)
                EngineHost.Frame();
        }

        /// <summary>A prop limited to one a zone is placed at most once in each, and the zone's
        /// generation still ends.</summary>
        [Fact]
        public void APropLimitedPerZoneIsPlacedOnceAZoneAndTheGenerationEnds()
        {
            MainThread.Run(() =>
            {
                var locker = Resources.Load<CommonProps>("World/Loot_Locker");
                try
                {
                    // Members.Set returns its target, so the two field changes chain on the same
                    // asset. Afterwards the locker is flagged MaxInZone and allowed once per zone.
                    Members.Set(Members.Set(locker, "MaxInZone", true), "LimitPerZone", 1);
                    StartWorld(1001);
                    // The per-zone count is held to 0..1. The Contains check that follows requires
                    // at least one locker overall, so the generation still finished placing it.
                    Assert.All(R.game.world.ZoneEntities, z => Assert.InRange(z.AllProps.Count(p => p.Props == locker), 0, 1));
                    Assert.Contains(R.game.world.AllProps, p => p.Props == locker);
                }
                finally
                {
                    // Resets the asset's two fields to false and 0 in finally, so the change made
                    // at the start of this test does not reach later tests even when an assertion
                    // fails.
                    Members.Set(Members.Set(locker, "MaxInZone", false), "LimitPerZone", 0);
                }
            });
        }

        [Fact]
        public void SameSeedGeneratesSameWorldAndAnotherSeedAnother()
        {
            MainThread.Run(() =>
            {
                StartWorld(1001);
                string first = Layout();
                Assert.Equal(2, R.game.world.ZoneEntities.Count);
                Assert.True(R.game.world.ZoneEntities.All(z => z.Buildings.Count > 0));
                Assert.Contains(R.game.world.AllProps, p => p is DoorEntity);
                Assert.Contains(R.game.world.AllProps, p => p.Props.Type == PropsType.Lootable && p.Tasks.Any());
                Assert.Equal(new[] { "Anna", "Boris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                Assert.All(R.game.world.squad.Heroes, h => Assert.NotNull(h.Instance));

                // Resetting the host between starts makes each world generate from scratch. The
                // third start, with seed 1001 again, must then rebuild exactly the first layout.
                EngineHost.Reset();
                StartWorld(2002);
                Assert.NotEqual(first, Layout());

                EngineHost.Reset();
                StartWorld(1001);
                Assert.Equal(first, Layout());
            });
        }

        [Fact]
        public void ClockStandsStillWhileLoadingThenRunsTheWorldInGameTime()
        {
            MainThread.Run(() =>
            {
                typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, false);
                EngineHost.RegisterScene(BootScene.Name, BootScene.Build);
                EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
                WorldScene.Open();
                // Runs 200 frames without RunUntilStarted, so the world is built but the session
                // has not been started.
                for (int frame = 0; frame < 200; frame++)
                    EngineHost.Frame();
                // Built, but the loading screen has not been clicked away.
                Assert.NotNull(R.game.world.CurrentZone);
                Assert.True(R.game.scheduler.IsStopped());
                Assert.Equal(0, R.game.env.TimeSinceStartInSec);

                Assert.True(WorldScene.RunUntilStarted(100));
                float anomaly = R.game.world.CurrentZone.Anomaly.Value;
                // The assertions below expect 24 seconds of session time to reach at least 24
                // in-game hours and the current zone's anomaly value to rise.
                RunGameSeconds(24);
                Assert.True(R.game.env.InGameTime.TotalHours >= 24);
                Assert.True(R.game.world.CurrentZone.Anomaly.Value > anomaly);
            });
        }

        [Fact]
        public void SavedWorldLoadsBackAndRestartGeneratesANewOne()
        {
            MainThread.Run(() =>
            {
                StartWorld();
                try
                {
                    // Two seconds of play make the saved session time non-zero, so the later check
                    // that time did not go backwards is meaningful.
                    RunGameSeconds(2);
                    string layout = Layout();
                    double time = R.game.env.TimeSinceStartInSec;
                    GameSessionControllersAggregator.Save();
                    Assert.True(GameSessionControllersAggregator.SaveExist);

                    // The main menu's Continue.
                    typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, true);
                    // Setting a different seed before Continue lets the test show that the loaded
                    // world takes seed 1001 from the save, not from B.ABC.Seed.
                    B.ABC.Seed = 2002;
                    MainMenuScene.LoadWorldScene();
                    RunUntilReloaded();
                    Assert.True(R.game.Dungeon.wasLoaded);
                    Assert.Equal(1001u, R.Seed);
                    Assert.Equal(layout, Layout());
                    Assert.True(R.game.env.TimeSinceStartInSec >= time);
                    Assert.Equal(new[] { "Anna", "Boris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                    Assert.All(R.game.world.squad.Heroes, h => Assert.NotNull(h.Instance));

                    // After ShiftR the save is gone and the reloaded world is freshly generated.
                    // It uses seed 2002, which B.ABC.Seed still holds, yet keeps the same two
                    // heroes.
                    RestartTutorialTests.ShiftR();
                    Assert.False(GameSessionControllersAggregator.SaveExist);
                    RunUntilReloaded();
                    Assert.False(R.game.Dungeon.wasLoaded);
                    Assert.Equal(2002u, R.Seed);
                    Assert.Equal(new[] { "Anna", "Boris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                }
                finally
                {
                    // Restores the seed that StartWorld uses by default and removes the saved
                    // world, so later tests start without a save.
                    B.ABC.Seed = 1001;
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
