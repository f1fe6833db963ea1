/*
 * Drives the game-time scheduler by hand, with no world running. LoadSettings installs the shipped
 * game settings, and NewClock wires a fresh session environment to a new scheduler. Each test then
 * calls Tick itself and reads what the scheduler passed on. It checks the time given to scheduled
 * objects and to condition updates, and how the environment's time since start and in-game time
 * follow from it. The shipped settings must be in place before any clock ticks, because the
 * in-game rate of sixty minutes per real second comes from them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Balance;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ClockTests
    {
        /// <summary>
        /// Keeps every value passed to UpdateTime and then runs onUpdate, so a test can act from
        /// inside the scheduler's own update loop.
        /// </summary>
        private class Recorder : IUpdatable
        {
            public readonly List<double> times = new List<double>();
            /// <summary>
            /// A no-op by default, so UpdateTime can call it without a null check.
            /// </summary>
            public Action onUpdate = () => { };

            public void UpdateTime(double time)
            {
                times.Add(time);
                onUpdate();
            }
        }

        /// <summary>
        /// An empty owner; AddActions is only given some owner object to file the conditions under.
        /// </summary>
        private class Owner : IConditionOwner { }

        /// <summary>
        /// The shipped game settings as the boot scene gives them.
        /// </summary>
        private static void LoadSettings()
        {
            var balance = new GameObject("Balance");
            // The object stays inactive while the component is added, so Unity holds back its
            // Awake until SetActive(true). By then the settings field is already filled in.
            balance.SetActive(false);
            var singletons = balance.AddComponent<GameBalanceSingletones>();
            // The settings field is non-public, so it is set by reflection.
            typeof(GameBalanceSingletones).GetField("gameSettingInternal", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(singletons, Resources.Load<GameSettings>("Settings/GameSettings"));
            balance.SetActive(true);
        }

        /// <summary>
        /// A session environment whose game time is a new clock.
        /// </summary>
        private static GameTimeScheduler NewClock(out GameSessionEnvironment env, double timeSinceStartInSec = 0)
        {
            env = new GameSessionEnvironment();
            // Made before the scheduler, because the scheduler's constructor takes the
            // environment's ProgressActions.
            env.ProgressActions = new ProgressActions(env);
            var clock = new GameTimeScheduler(env.ProgressActions, timeSinceStartInSec);
            // Lets the environment's TimeSinceStartInSec and InGameTime read this clock; the
            // assertions below depend on it.
            env.gameTime = clock;
            return clock;
        }

        [Fact]
        public void ScheduledObjectsGetEachFramesGameTimeAndInGameTimeRunsSixtyMinutesASecond()
        {
            MainThread.Run(() =>
            {
                LoadSettings();
                var clock = NewClock(out var env);
                var entity = new Recorder();
                var post = new Recorder();
                var late = new Recorder();
                clock.Schedule(entity);
                clock.SchedulePostUpdate(post);
                // An object scheduled during the loop starts next frame; one unscheduled is skipped.
                entity.onUpdate = () => { clock.Schedule(late); clock.Unschedule(entity); };

                // Each pass steps the engine once and then ticks by its deltaTime. Fifty frames of
                // FrameStep add up to the 1.0 s asserted below, which is 60 in-game minutes.
                for (int frame = 0; frame < 50; frame++)
                {
                    EngineHost.Frame();
                    clock.Tick(Time.deltaTime);
                }

                // The entity unscheduled itself on its first update, so it got one update. Its
                // value is that frame's step, not a running total.
                Assert.Equal(new[] { (double)EngineHost.FrameStep }, entity.times);
                Assert.Equal(50, post.times.Count);
                // Late was scheduled during the first frame, so it is updated on the remaining 49.
                Assert.Equal(49, late.times.Count);
                Assert.All(late.times, t => Assert.Equal(EngineHost.FrameStep, t, 5));
                Assert.Equal(1.0, env.TimeSinceStartInSec, 4);
                Assert.Equal(60.0, env.InGameTime.TotalMinutes, 2);
            });
        }

        [Fact]
        public void StopAndContinueNestAndScaleTimeChangesTheSpeed()
        {
            MainThread.Run(() =>
            {
                LoadSettings();
                var clock = NewClock(out var env);
                var entity = new Recorder();
                clock.Schedule(entity);

                // Two Stops and one Continue leave the clock stopped: the Tick(1) below passes
                // nothing on and adds no time.
                clock.Stop();
                clock.Stop();
                clock.Continue();
                clock.Tick(1f);
                Assert.True(clock.IsStopped());
                Assert.Empty(entity.times);
                Assert.Equal(0.0, env.TimeSinceStartInSec);

                // With the second Stop undone, one more Continue is a surplus one. ScaleTime(0.5)
                // then halves the tick: 1 s becomes 0.5 s, or 30 in-game minutes.
                clock.Continue();
                clock.Continue();
                clock.ScaleTime(0.5f);
                clock.Tick(1f);
                Assert.False(clock.IsStopped());
                Assert.Equal(new[] { 0.5 }, entity.times);
                Assert.Equal(TimeSpan.FromMinutes(30), env.InGameTime);

                // One Stop after the surplus Continue stops the clock again.
                clock.Stop();
                Assert.True(clock.IsStopped());
            });
        }

        [Fact]
        public void TimeConditionsAreUpdatedEachTickAndNightConditionsAtANewDay()
        {
            MainThread.Run(() =>
            {
                LoadSettings();
                var clock = NewClock(out var env);
                var met = new List<ConditionInstance>();
                // Collects every condition instance that ProgressActions reports as met, in order.
                env.ProgressActions.OnActionConditionMet += a => met.Add(a.conditionInstance);
                var afterStart = new TimeIntervalCondition().Create(env);
                var night = new NightCondition().Create(env);
                env.ProgressActions.AddActions(new Owner(), new List<ConditionInstance> { afterStart, night });

                // 23.75 s is 1425 in-game minutes, 15 short of a day, so only the time condition
                // is met.
                clock.Tick(23.75f);
                Assert.Equal(new[] { afterStart }, met);

                // 0.25 s more reaches 24 s, or 1440 minutes: the first full day, so the night
                // condition is met as well.
                clock.Tick(0.25f);
                Assert.Equal(1, env.InGameTime.Days);
                Assert.Equal(new[] { afterStart, night }, met);

                // A loaded save later in the same day raises no day change on its first tick.
                met.Clear();
                // Starting at 30 s puts the clock six hours into day 1. Ticking to 31 s stays
                // within that day.
                clock = NewClock(out env, timeSinceStartInSec: 30);
                env.ProgressActions.OnActionConditionMet += a => met.Add(a.conditionInstance);
                env.ProgressActions.AddActions(new Owner(), new List<ConditionInstance> { new NightCondition().Create(env) });
                clock.Tick(1f);
                Assert.Empty(met);
            });
        }
    }
}
