/*
 * Tests the decision windows (QTEs) a task can raise, the dropping and picking up of items, and
 * putting on outerwear. Each test starts a world. It then either runs a real task until its window
 * appears, calls MakeDecision or a zone's QteController directly, or builds Task and QTE assets in
 * memory through Members.Set, which returns its target so calls can nest. Frames from
 * TaskItemTests is used to run up to a frame limit until a predicate holds, and () => false runs
 * the full count. The assertions after each wait check the outcome rather than relying on the
 * wait.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TaskItemTests;

namespace Game.Tests
{
    /// <summary>Decisions (QTE windows) a task raises, and the exchange and equipment jobs.</summary>
    public class QteExchangeTests
    {
        /// <summary>
        /// Adds up the amounts of all stacks of the named item.
        /// </summary>
        private static int Count(CharacterEntity hero, string item)
        {
            return hero.Items.ReadableItems.Where(i => i.item.name == item).Sum(i => i.Amount);
        }

        /// <summary>
        /// Searches inactive children too. Single throws if no button, or more than one, has the
        /// name.
        /// </summary>
        internal static Button ButtonOf(QTEDialogWindow window, string name)
        {
            return window.GetComponentsInChildren<Button>(true).Single(b => b.name == name);
        }

        [Fact]
        public void TaskHalfDoneAsksItsQuestionAndTheYesAnswerGivesTheRationThenTheTaskEnds()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // Enters the first room through its door and takes a locker that still has tasks.
                var locker = DoorGateTests.WalkThroughDoor().Props.First(p => p.Props.name == "Loot_Locker" && p.Tasks.Any());
                var anna = (Hero)R.game.world.squad.Heroes.First().Instance;
                SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = anna;
                // A SearchQte task is added to the locker and its locator is rebuilt so the task
                // can be started.
                var task = new TaskInstance(Resources.Load<Task>("World/SearchQte"), locker);
                locker.Tasks.Add(task);
                locker.Instance.UpdateTaskLocator(locker.Tasks);

                locker.Instance.Locator.StartTask(task, anna);
                // Waits up to 3000 frames for the decision window to open.
                Frames(3000, () => anna.MakingDecision != null);
                var window = anna.MakingDecision;
                Assert.IsType<QTEDialogWindow>(window);
                Assert.True(task.lifeTime.NormalizedTime >= 0.5);
                Assert.True(SceneObj<GamePanel>.SceneInstance.LockedKeys);
                // While the window is open the task's time must not move; 30 frames later it is
                // unchanged.
                double paused = task.lifeTime.NormalizedTime;
                Frames(30, () => false);
                Assert.Equal(paused, task.lifeTime.NormalizedTime);

                // Yes gives a Ration and no Note1 and unlocks the keys. The task then ends and is
                // removed from the locker.
                ButtonOf(window, "Yes").onClick.Invoke();
                Assert.Equal(1, Count(anna.Entity, "Ration"));
                Assert.Equal(0, Count(anna.Entity, "Note1"));
                Assert.False(SceneObj<GamePanel>.SceneInstance.LockedKeys);
                Frames(3000, () => anna.Entity.ActiveTask == null);
                Assert.Null(anna.Entity.ActiveTask);
                Assert.DoesNotContain(task, locker.Tasks);
            });
        }

        [Fact]
        public void CoinDecisionTossesItsCoinRunsTheRolledOutcomeAndContinues()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = (Hero)R.game.world.squad.Heroes.First().Instance;
                // An empty action array is passed, so what the ration check sees comes from the
                // coin QTE itself.
                anna.MakeDecision(Resources.Load<QTE>("World/Qte_Coin"), new ICharacterModifyAction[0]);
                var window = anna.MakingDecision;
                Assert.IsType<QTECoinWindow>(window);
                // The coin window hides its No button.
                Assert.False(ButtonOf(window, "No").gameObject.activeSelf);

                ButtonOf(window, "Yes").onClick.Invoke();
                // Waits for the rolled outcome to give the ration and for Yes to be clickable
                // again.
                Frames(3000, () => Count(anna.Entity, "Ration") > 0 && ButtonOf(window, "Yes").interactable);
                Assert.Equal(1, Count(anna.Entity, "Ration"));
                Assert.True(ButtonOf(window, "Yes").interactable);

                ButtonOf(window, "Yes").onClick.Invoke();
                Frames(2, () => false);
                // Compared with ==, which Unity makes true once the window object is destroyed.
                Assert.True(window == null);
                Assert.Equal(1, Count(anna.Entity, "Ration"));

                // The coin has only a winning side: a second win in a row must not look for a losing one.
                anna.MakeDecision(Resources.Load<QTE>("World/Qte_Coin"), new ICharacterModifyAction[0]);
                window = anna.MakingDecision;
                ButtonOf(window, "Yes").onClick.Invoke();
                Frames(3000, () => Count(anna.Entity, "Ration") > 1);
                Assert.Equal(2, Count(anna.Entity, "Ration"));
            });
        }

        /// <summary>
        /// Builds a QTE asset in memory with the given probability and conditions. Its Yes and No
        /// buttons are borrowed from Qte_Noise.
        /// </summary>
        private static QTE NewQte(float probability, params QTE.IQTECondition[] conditions)
        {
            var qte = ScriptableObject.CreateInstance<QTE>();
            Members.Set(qte, "Probability", probability);
            Members.Set(qte, "YesButton", Resources.Load<QTE>("World/Qte_Noise").YesButton);
            Members.Set(qte, "NoButton", Resources.Load<QTE>("World/Qte_Noise").NoButton);
            return Members.Set(qte, "Conditions", conditions.ToList());
        }

        [Fact]
        public void ControllerPicksOnlySuitableQtesAndCountsOnlyThoseShown()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // One QteController per zone, so zones[0] and zones[1] keep separate histories.
                var zones = R.game.world.ZoneEntities.Select(z => z.QteController).ToList();
                var once = NewQte(1, new QTE.Count());
                var onceInWorld = NewQte(1, Members.Set(new QTE.Count(), "inWholeWorld", true));
                var afterOnce = NewQte(1, Members.Set(new QTE.Depend(), "qte", once));
                var never = NewQte(0);

                // afterOnce is refused because once has not been shown yet, and never has
                // probability 0. The empty history shows that refused QTEs are not counted.
                Assert.Null(zones[0].GetSuitableQTE(new[] { afterOnce }));
                Assert.Null(zones[0].GetSuitableQTE(new[] { never }));
                Assert.Empty(zones[0].History);
                Assert.Same(once, zones[0].GetSuitableQTE(new[] { once }));
                // A plain Count lets a QTE show once per zone, so the second request in zone 0 is
                // refused.
                Assert.Null(zones[0].GetSuitableQTE(new[] { once }));
                // Count is kept per zone unless it asks for the whole world.
                Assert.Same(once, zones[1].GetSuitableQTE(new[] { once }));
                // Once has now been shown, so the Depend condition lets afterOnce through.
                Assert.Same(afterOnce, zones[0].GetSuitableQTE(new[] { afterOnce }));
                Assert.Same(onceInWorld, zones[0].GetSuitableQTE(new[] { onceInWorld }));
                // inWholeWorld counts across zones, so the show in zone 0 blocks zone 1.
                Assert.Null(zones[1].GetSuitableQTE(new[] { onceInWorld }));
            });
        }

        [Fact]
        public void QtesDueTogetherGiveOneDecisionOnceAndTheTaskKeepsItsOwnList()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                // The task gets a SimpleLifeTime and UseQTE on. Two QTEs fall due at time 0 and
                // one at 0.5.
                var task = Members.Set(ScriptableObject.CreateInstance<Task>(), "lifeTime", new SimpleLifeTime());
                Members.Set(task, "UseQTE", true);
                var first = NewQte(1);
                var second = NewQte(1);
                Func<QTE, double, Task.QTETime> at = (qte, time) =>
                    (Task.QTETime)Members.Set((object)Members.Set((object)new Task.QTETime(), "QTE", qte), "NormalizedTime", time);
                Members.Set(task, "Qtes", new[] { at(first, 0), at(second, 0), at(NewQte(1), 0.5) }.ToList());
                var instance = new TaskInstance(task, anna);

                // QTEs due together are alternatives: one is drawn (by its band) and all are spent.
                instance.ProcessQTEs(anna);
                var window = anna.Instance.MakingDecision;
                // The test expects the second of the two due QTEs to be drawn.
                Assert.Same(second, window.CurrentQTE);
                // A second call at the same time opens nothing new, since both QTEs due at 0 are
                // spent.
                instance.ProcessQTEs(anna);
                Assert.Same(window, anna.Instance.MakingDecision);
                // The task asset keeps all three entries; only the instance spends its copies.
                Assert.Equal(3, task.Qtes.Count);
            });
        }

        [Fact]
        public void DroppedRationLiesInAPouchThatTheSelectedHeroTakesWhole()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
                var (anna, boris) = (heroes[0], heroes[1]);
                anna.Entity.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Ration"), 1));
                // A random drop of Anna's one ration moves it into a single new Loot_Pouch holding
                // 1.
                anna.Entity.HandleAction(Members.Set(new RemoveItemsAction(), "random", true));
                Assert.Equal(0, Count(anna.Entity, "Ration"));
                var pouch = R.game.world.AllProps.Single(p => p.Props.name == "Loot_Pouch");
                Assert.Equal(1, pouch.Instance.GetComponent<ItemsPoolComponent>().Pool.ReadableItems.Sum(i => i.Amount));

                // The pouch lies in the room behind the first door.
                Assert.Same(pouch.room, DoorGateTests.WalkThroughDoor());
                SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = boris;
                // Boris, now selected, runs the pouch's only task, and the ration comes over to
                // him whole.
                pouch.Instance.Locator.StartTask(pouch.Tasks.Single(), boris);
                Frames(3000, () => Count(boris.Entity, "Ration") > 0);
                Assert.Equal(1, Count(boris.Entity, "Ration"));
                Frames(10, () => false);
                // Once emptied, the pouch is removed from the world's props after a few frames.
                Assert.DoesNotContain(pouch, R.game.world.AllProps);
            });
        }

        [Fact]
        public void ASecondDropJoinsTheNearbyPouchWhileItHasRoom()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                anna.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Ration"), 1));
                anna.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Note1"), 1));
                var drop = Members.Set(new RemoveItemsAction(), "random", true);
                // Two random drops of two different items go into one pouch, which Single
                // confirms, as two entries.
                anna.HandleAction(drop);
                anna.HandleAction(drop);
                var pouch = R.game.world.AllProps.Single(p => p.Props.name == "Loot_Pouch");
                Assert.Equal(2, pouch.Instance.GetComponent<ItemsPoolComponent>().Pool.ReadableItems.Count());
            });
        }

        [Fact]
        public void HeroPutsOnTheCoatAndTheParkaIsPutAway()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                var coat = Resources.Load<Item>("World/Coat");
                anna.Items.AddItems(new ItemInstance(coat, 1));
                var model = anna.Instance.transform;
                // Putting on the coat turns on its child model and turns off the Parka child.
                anna.Instance.Ammo.AttachOuterwear(anna.Items[coat], anna.Items);
                Assert.Same(coat, anna.Instance.Ammo.CurrentOuterwear);
                Assert.True(model.FindChildRecursively("Coat").gameObject.activeSelf);
                Assert.False(model.FindChildRecursively("Parka").gameObject.activeSelf);
            });
        }
    }
}
