/*
 * Each test here starts a world and drives it frame by frame through Frames, which stops early
 * once its condition holds and fails the test if the game logs an exception during those frames.
 * StartAtLocker walks through the door, picks the locker prop that still has a task, and makes
 * Anna the controlled character. The tests then start or click tasks and act on item pools and
 * locks, asserting the heroes' task and item state after each step. Rations adds up ration amounts
 * across stacks, so a split stack still reads as one total.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tasks on props and items in the world the session builds.</summary>
    public class TaskItemTests
    {
        /// <summary>
        /// Plays at most count frames. A condition already true plays none, and running out of
        /// frames does not fail the test by itself, so the caller's asserts decide.
        /// </summary>
        internal static void Frames(int count, Func<bool> until)
        {
            Unthrown(() =>
            {
                // The condition is checked before each frame, so the loop stops on the first frame
                // after which it holds.
                for (int i = 0; i < count && !until(); i++)
                    EngineHost.Frame();
            });
        }

        /// <summary>Plays the frames; an exception the game logs in them, or an empty text key
        /// asked for, fails the test. The HUD's unsubscribing from a controller already destroyed
        /// when a scene unloads is not play, and is left out.</summary>
        internal static void Unthrown(Action play)
        {
            // Messages are collected rather than failing at once, so one assert can report every
            // entry logged during play.
            var thrown = new System.Collections.Generic.List<string>();
            Application.LogCallback handler = (message, stack, type) =>
            {
                // && binds tighter than ||. An exception is recorded unless its stack passes
                // through an OnDestroy frame, and a message ending in the missing-key text is
                // recorded whatever its log type.
                if (type == LogType.Exception && !stack.Contains(".OnDestroy(") || message.EndsWith("No text for key: "))
                    thrown.Add(message + stack);
            };
            Application.logMessageReceived += handler;
            try
            {
                play();
            }
            finally
            {
                // Removing the handler in finally keeps later tests' logs out even when play
                // throws.
                Application.logMessageReceived -= handler;
            }
            // The assert runs after the handler is removed, and its message joins all recorded
            // entries with separator lines.
            Assert.True(thrown.Count == 0, string.Join("\n----\n", thrown));
        }

        /// <summary>The world with Anna walked through the door of her room and its locker.</summary>
        internal static (PropsEntity locker, Hero anna, Hero boris) StartAtLocker(uint seed = 1001)
        {
            WorldSessionTests.StartWorld(seed);
            // Takes the first prop named Loot_Locker that still has a task, in the room that
            // WalkThroughDoor returns.
            var locker = DoorGateTests.WalkThroughDoor().Props.First(p => p.Props.name == "Loot_Locker" && p.Tasks.Any());
            var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
            // Makes Anna the character under control, so task starts and clicks are hers.
            SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = heroes[0];
            // Anna and Boris are the squad's first two heroes; a squad of fewer than two throws
            // here.
            return (locker, heroes[0], heroes[1]);
        }

        private static int Rations(CharacterEntity hero)
        {
            // Adds the Amount of every stack named Ration, so stacks of 2 and 5 read as 7.
            return hero.Items.ReadableItems.Where(i => i.item.name == "Ration").Sum(i => i.Amount);
        }

        [Fact]
        public void HeroSearchingTheLockerFindsTheCoatAndWearsItThroughTheExchangeWindow()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, _) = StartAtLocker();
                // Single throws unless the locker has exactly one task.
                var task = locker.Tasks.Single();
                locker.Instance.Locator.StartTask(task, anna);
                // Starting the task first gives Anna a potential task; this waits up to 20 frames
                // for it.
                Frames(20, () => anna.Entity.PotentialTask != null);
                Assert.Same(task, anna.Entity.PotentialTask);
                var coat = Resources.Load<Item>("World/Coat");
                // The search runs until the coat appears among Anna's items, for up to 2000
                // frames.
                Frames(2000, () => anna.Entity.Items.ReadableItems.Any(i => i.item == coat));
                // A condition that is never true plays all ten frames, so the finished task can be
                // cleared, removed from the locker and the locker unblocked before the asserts.
                Frames(10, () => false);
                Assert.Null(anna.Entity.ActiveTask);
                Assert.Empty(locker.Tasks);
                Assert.False(locker.IsBlocked);

                var exchange = EquipmentTests.OpenExchange(anna);
                var coatImage = exchange.transform.Find("Left/Pool").GetComponentsInChildren<ItemImage>().Single(i => i.Item.item == coat);
                // Hands the equipment window a drag of the coat's image from the pool, as dropping
                // it there would.
                exchange.transform.Find("Left/Equipment").GetComponent<EquipmentWindow>().OnDrop(EquipmentTests.Drag(coatImage));
                Assert.Same(coat, anna.Ammo.CurrentOuterwear);
            });
        }

        [Fact]
        public void TaskInProgressRefusesAnotherHeroAndItsOwnClickCancelsKeepingProgress()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, boris) = StartAtLocker();
                var task = locker.Tasks.Single();
                locker.Instance.Locator.StartTask(task, anna);
                // Waits until the task is active and its remaining time is below the full time, so
                // the search has made progress.
                Frames(2000, () => anna.Entity.ActiveTask == task && task.lifeTime.remainTime < task.lifeTime.time);
                var button = locker.Instance.Locator.TaskButtons.Single(b => b.CurrentTask == task);

                // Boris clicking a task Anna is busy with gets no potential task.
                button.Click(boris);
                Assert.Null(boris.Entity.PotentialTask);
                // A quick second click on the task she is doing is a double click: swallowed.
                button.Click(anna);
                Assert.Same(task, anna.Entity.ActiveTask);

                // Stopping the scheduler holds the search still. The 30 frames set this click
                // apart from the previous one, so it is not taken as a double click.
                R.game.scheduler.Stop();
                Frames(30, () => false);
                button.Click(anna);
                Assert.Null(anna.Entity.ActiveTask);
                // A cancelled search is no longer in progress.
                Assert.False(task.IsJustInProgress);
                // Search keeps its progress when cancelled (ResetWhenCancel is off).
                Assert.True(task.lifeTime.remainTime < task.lifeTime.time);
                // Anna gains no rations, since the search never finished.
                Assert.Equal(0, Rations(anna.Entity));
            });
        }

        [Fact]
        public void PoolStacksUpToTheStackCountWithinItsCapacityAndRemovesAcrossStacks()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var ration = Resources.Load<Item>("World/Ration");
                // In the asserts below, 7 rations fill one stack of 5 and leave 2, listed as 2
                // then 5, in the pool's two stacks.
                var pool = new ItemsPool(2);
                pool.AddItems(new ItemInstance(ration, 7));
                Assert.Equal(new[] { 2, 5 }, pool.ReadableItems.Select(i => i.Amount));
                // Three more fit by topping the 2 up to 5; a fourth would need a third stack.
                Assert.True(pool.HasFreeSlots(new ItemInstance(ration, 3)));
                Assert.False(pool.HasFreeSlots(new ItemInstance(ration, 4)));

                // Removing 6 empties one stack and takes from the other: 7 - 6 leaves a single
                // stack of 1.
                pool.RemoveItems(new[] { new ItemInstance(ration, 6) });
                Assert.Equal(new[] { 1 }, pool.ReadableItems.Select(i => i.Amount));
            });
        }

        [Fact]
        public void LockedItemsLeaveTheStackUntilUnlockedOrUsed()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                var ration = Resources.Load<Item>("World/Ration");
                anna.Items.AddItems(new ItemInstance(ration, 3));

                // Locking 2 of the 3 rations takes them out of the count, leaving 1.
                anna.HandleAction(new LockItemAction { items = new[] { new ItemInstance(ration, 2) } });
                Assert.Equal(1, Rations(anna));
                // Not enough left to lock two more: nothing changes.
                anna.HandleAction(new LockItemAction { items = new[] { new ItemInstance(ration, 2) } });
                Assert.Equal(1, Rations(anna));
                // Only one lock context exists, so the refused lock added none.
                Assert.Single(anna.GetLockContexts(new ItemInstance(ration)));

                // Unlocking returns the 2 locked rations (1 + 2 = 3), and no stack stays flagged
                // locked.
                anna.HandleAction(new UnlockLockerAction { locker = anna.GetLockContexts(new ItemInstance(ration)).Single() });
                Assert.Equal(3, Rations(anna));
                Assert.False(anna.Items.ReadableItems.Any(i => i.IsLocked));

                anna.HandleAction(new LockItemAction { items = new[] { new ItemInstance(ration, 2) } });
                // With UseItems set, unlocking consumes the locked 2 instead of returning them: 3
                // - 2 = 1.
                anna.HandleAction(new UnlockLockerAction { locker = anna.GetLockContexts(new ItemInstance(ration)).Single(), UseItems = true });
                Assert.Equal(1, Rations(anna));
            });
        }
        [Fact]
        public void HeroEatsARationThroughItsUseTaskAndACancelledUseGivesItBack()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                var ration = Resources.Load<Item>("World/Ration");
                anna.Items.AddItems(new ItemInstance(ration, 2));

                // Using a ration takes it at once (2 becomes 1) and starts the ration's UseTask.
                Assert.True(anna.Items.UseItems(anna.Items[ration], anna));
                Assert.Equal(1, Rations(anna));
                Frames(200, () => anna.ActiveTask != null);
                Assert.Same(ration.UseTask, anna.ActiveTask.task);
                // Waits until the hero's entry in ItemTasks is gone, which marks the use as done.
                // The count stays 1 because the ration was taken at the start.
                Frames(2000, () => !anna.Items.ItemTasks.ContainsKey(anna));
                Assert.Null(anna.ActiveTask);
                Assert.Equal(1, Rations(anna));
                Assert.DoesNotContain(anna.Tasks, t => t.task == ration.UseTask);

                // This second use takes the last ration; cancelling it gives the ration back to 1
                // and drops the ItemTasks entry.
                Assert.True(anna.Items.UseItems(anna.Items[ration], anna));
                Frames(200, () => anna.ActiveTask != null);
                Assert.True(anna.CancelTask());
                Assert.Equal(1, Rations(anna));
                Assert.False(anna.Items.ItemTasks.ContainsKey(anna));
            });
        }
    }
}
