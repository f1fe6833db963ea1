/*
 * Plays the shipped world on the main thread and checks what its data makes of survival, effects
 * and the workbench. The first test lets the cold freeze the heroes until every one has fallen and
 * the game-over screen shows; another refuels a generator and checks that its building lights up.
 * Two helpers chain: SearchTheWorkbench starts Anna's search task and answers its QTE window, and
 * RepairAtWorkbench then opens the tools window on the found axe. The answer branches the outcome:
 * "No" leads to a working repair, "Yes" to paranoia, an anomaly chill, a ration addiction and a
 * refused recipe. Every wait takes a frame cap, and the assertions after it check the outcome.
 */
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Survival, effects, the anomaly, the ghost, QTE and repair as the shipped data joins
    /// them to play.</summary>
    public class ShippedSurvivalTests
    {
        /// <summary>
        /// Waits up to 20000 frames for the first Freezing effect, then moves the whole squad away
        /// together and waits for game over.
        /// </summary>
        [Fact]
        public void HeroesLeftInTheColdFreezeFallAndTheLastFallEndsTheGame()
        {
            MainThread.Run(() =>
            {
                EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
                WorldSessionTests.StartWorld();
                var heroes = R.game.world.squad.Heroes;
                // Chill lowers their warmth in their room until they freeze: two effects at once.
                // Freezing comes below 10 warmth; the same update may already warm the hero past it.
                ShippedStoryTests.PlayUntil(() => heroes.Any(h => h.HasEffect(Resources.Load<Effect>("World/Freezing"))), 20000);
                // The bound is 11 rather than 10, so a hero who froze at 9.8 and was warmed to
                // 10.4 in that same update still passes.
                Assert.Contains(heroes, h => h.HasEffect(Resources.Load<Effect>("World/Freezing")) && h.stats[StatType.Warmth].value < 11);
                // The target point is 100 units along x and z from the first hero, so the whole
                // squad leaves the room it stood in.
                var street = heroes[0].Instance.transform.position + new Vector3(100f, 0f, 100f);
                foreach (var hero in heroes)
                    hero.Instance.TeleportTo(street);
                // The cap is 20000 frames; the asserts below then check that, by the time game
                // over shows, every hero has fallen.
                ShippedStoryTests.PlayUntil(() => GameOverUI.active, 20000);
                Assert.All(heroes, h => Assert.True(h.Instance.IsFallen));
                Assert.True(GameOverUI.active);
            });
        }
        [Fact]
        public void ARefuelledGeneratorLightsItsBuilding()
        {
            MainThread.Run(() =>
            {
                // StartAtLocker returns three values; only the second, Anna, is used here.
                var (_, anna, _) = TaskItemTests.StartAtLocker();
                var generator = R.game.world.CurrentZone.AllProps.OfType<GeneratorEntity>().First();
                generator.room.IsAvailable = true;
                var building = generator.room.Building;
                // Baseline before the task: the generator is idle and its room is dark.
                Assert.Equal("Idle", generator.CurrentState.Name);
                Assert.False(generator.room.IsLightOn);
                // A stop predicate that is never true runs all 10 frames, letting the scene settle
                // before the task starts.
                TaskItemTests.Frames(10, () => false);
                // Single requires the generator to offer exactly one task.
                generator.Instance.Locator.StartTask(generator.Tasks.Single(), anna);
                TaskItemTests.Frames(3000, () => generator.CurrentState.Name == "Working");
                Assert.Equal("Working", generator.CurrentState.Name);
                // The street room is appended, so every room of the building and its street must
                // be lit, not just the generator's own room.
                Assert.True(building.Rooms.Append(building.StreetRoom).All(r => r.IsLightOn));
            });
        }
        /// <summary>Anna searches the workbench and answers its noise decision; the worn axe is found.</summary>
        private static Hero SearchTheWorkbench(string answer)
        {
            // The workbench is found by its props asset name, and its room is opened by hand
            // before the task starts.
            var (_, anna, _) = TaskItemTests.StartAtLocker();
            var workbench = R.game.world.CurrentZone.AllProps.First(p => p.Props.name == "Utility_Workbench");
            workbench.room.IsAvailable = true;
            // Of the workbench's tasks, exactly one must be named SearchQte, or Single throws.
            workbench.Instance.Locator.StartTask(workbench.Tasks.Single(t => t.task.name == "SearchQte"), anna);
            // The search pauses on a decision; the wait ends as soon as Anna has one pending, or
            // after 3000 frames.
            TaskItemTests.Frames(3000, () => anna.MakingDecision != null);
            // The pending decision must be a QTEDialogWindow; the button matching the answer
            // ("Yes" or "No" in the tests below) is clicked.
            QteExchangeTests.ButtonOf(Assert.IsType<QTEDialogWindow>(anna.MakingDecision), answer).onClick.Invoke();
            // The helper returns only after Anna's task has finished, so the found items are in
            // place.
            TaskItemTests.Frames(3000, () => anna.Entity.ActiveTask == null);
            return anna;
        }

        /// <summary>The repair window of the found axe, from the workbench's tools window.</summary>
        private static RepairWindow RepairAtWorkbench(Hero anna)
        {
            var workbench = R.game.world.CurrentZone.AllProps.First(p => p.Props.name == "Utility_Workbench");
            workbench.room.IsAvailable = true;
            // First rather than Single picks the UseWorkbench task among the workbench's tasks.
            workbench.Instance.Locator.StartTask(workbench.Tasks.First(t => t.task.name == "UseWorkbench"), anna);
            // After the tools window turns active, ten more frames pass before its content is
            // read.
            TaskItemTests.Frames(3000, () => GamePanel.SceneInstance.toolsWindow.gameObject.activeSelf);
            TaskItemTests.Frames(10, () => false);
            var window = GamePanel.SceneInstance.toolsWindow;
            // Exactly one tool image under Scroll/Content may hold the axe; clicking it brings up
            // the repair window read on the next line.
            ListenerTests.Click(window.transform.Find("Scroll/Content").GetComponentsInChildren<ToolItemImage>().Single(i => i.Item.item.name == "Axe").gameObject);
            return window.GetComponentInChildren<RepairWindow>();
        }

        [Fact]
        public void TheFoundAxeIsRepairedWithTheTapeAtTheWorkbench()
        {
            MainThread.Run(() =>
            {
                var anna = SearchTheWorkbench("No");
                // The axe is looked up fresh on each call, first in the squad's items and then in
                // Anna's, since repair may change which instance holds it.
                System.Func<ItemInstance> axe = () => R.game.world.squad.Items.ReadableItems.Concat(anna.Entity.Items.ReadableItems).First(i => i.item.name == "Axe");
                // The found axe starts at 40 durability; the test expects the repair to bring it
                // to 100.
                Assert.Equal(40, axe().Durability);
                var repair = RepairAtWorkbench(anna);
                // With the "No" answer the recipe is available, so Craft is interactable.
                Assert.True(repair.transform.Find("Craft").GetComponent<UnityEngine.UI.Button>().interactable);
                ListenerTests.Click(repair.transform.Find("Craft").gameObject);
                // The static RepairWindow.isRepairing flag is watched until the repair finishes,
                // for up to 3000 frames.
                TaskItemTests.Frames(3000, () => !RepairWindow.isRepairing);
                Assert.Equal(100, axe().Durability);
            });
        }

        [Fact]
        public void SearchingTheWorkbenchAsksADecisionDrivesMadTheAnomalyPastItsThresholdWithAnAddictionAndARationGivesItsEffectButTheAxesRecipeIsRefused()
        {
            MainThread.Run(() =>
            {
                // The "Yes" answer gives Anna the Paranoia effect checked next.
                var anna = SearchTheWorkbench("Yes");
                Assert.Contains(anna.Entity.Effects, e => e.effect.name == "Paranoia");
                // One frame lets the big madness icon pick up the effect's name.
                EngineHost.Frame();
                Assert.Equal("Paranoia", Object.FindObjectOfType<MadnessIconBigUI>().Text);

                // Paranoia feeds the anomaly up to its threshold, whose event chills the selected hero.
                var chill = Resources.Load<Effect>("World/Chill");
                // Up to 20000 frames are allowed for the anomaly to climb far enough to trigger
                // the chill.
                TaskItemTests.Frames(20000, () => anna.Entity.HasEffect(chill));
                // When the chill lands, the anomaly is expected to be between 10 and 12.
                Assert.InRange(R.game.world.CurrentZone.Anomaly.Value, 10f, 12f);
                // Paranoia has made her addicted to rations.
                var ration = Resources.Load<Item>("World/Ration");
                Assert.Contains(ration, anna.Entity.AddictionItems.Keys);
                // UseItems takes her ration stack and must report that it was used.
                Assert.True(anna.Entity.Items.UseItems(anna.Entity.Items[ration], anna.Entity));
                ShippedStoryTests.PlayUntil(() => anna.Entity.HasEffect(Resources.Load<Effect>("World/Sated")), 3000);
                Assert.True(anna.Entity.HasEffect(Resources.Load<Effect>("World/Sated")));
                // Without the tape the noise's other answer gives, the axe's recipe is refused.
                Assert.False(RepairAtWorkbench(anna).transform.Find("Craft").GetComponent<UnityEngine.UI.Button>().interactable);
            });
        }
    }
}
