using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The puzzle props of the shipped world as a player reaches them: the mixer's pour
    /// buttons and the intercom's keypad.</summary>
    public class PuzzlePropTests
    {
        /// <summary>The world with Anna selected by her hotkey, walked in through the outside door of
        /// her room (the prop's) and on to its door nearest the prop: a room that a door opens on
        /// her walk to the prop drops the walk's task (Hero.OnInvalidDestination).</summary>
        private static (PropsEntity prop, Hero anna) StartAt(string name)
        {
            WorldSessionTests.StartWorld();
            var prop = R.game.world.CurrentZone.AllProps.First(p => p.Props.name == name);
            Tap(KeyCode.Alpha1);
            DoorGateTests.WalkThroughDoor();
            DoorGateTests.WalkThroughDoor(NearestDoor(prop));
            return (prop, (Hero)R.game.world.squad.Heroes[0].Instance);
        }

        private static DoorEntity NearestDoor(PropsEntity prop)
        {
            return prop.room.Props.OfType<DoorEntity>()
                .OrderBy(d => Vector3.Distance(d.Instance.transform.position, prop.Instance.transform.position)).First();
        }

        /// <summary>Plays the frames until the hero has done her clicked task and what it led to;
        /// returns the tasks she ran.</summary>
        private static List<string> Played(Hero hero)
        {
            var played = new List<string>();
            for (int frame = 0, idle = 0; frame < 4000 && idle < 120; frame++)
            {
                ShippedStoryTests.PlayUntil(() => false, 1);
                var task = hero.Entity.ActiveTask ?? hero.Entity.PotentialTask;
                idle = task == null ? idle + 1 : 0;
                if (hero.Entity.ActiveTask != null && played.LastOrDefault() != hero.Entity.ActiveTask.task.name)
                    played.Add(hero.Entity.ActiveTask.task.name);
            }
            return played;
        }

        private static int Count(Hero hero, string item)
        {
            return hero.Entity.Items.ReadableItems.Where(i => i.item.name == item).Sum(i => i.Amount);
        }

        [Fact]
        public void TheWorldStartsWithoutAnExceptionFromThePuzzleProps()
        {
            MainThread.Run(() =>
            {
                var thrown = new List<string>();
                Application.LogCallback handler = (message, stack, type) =>
                {
                    if (type == LogType.Exception && new[] { "RecipeUI", "IntercomUI", "PropsInterfaceUI" }.Any(stack.Contains))
                        thrown.Add(message + stack);
                };
                Application.logMessageReceived += handler;
                try
                {
                    var (mixer, _) = StartAt("Utility_Mixer");
                    Frames(10);
                    mixer.room.IsAvailable = false;
                    Frames(10);
                }
                finally
                {
                    Application.logMessageReceived -= handler;
                }
                Assert.Empty(thrown);
            });
        }

        /// <summary>The recipe is 322 in this world; a first powder 1 fails at once.</summary>
        [Fact]
        public void TheMixerFailsAWrongPowderAndMixesTheRecipeByItsButtons()
        {
            MainThread.Run(() =>
            {
                var (mixer, anna) = StartAt("Utility_Mixer");
                Assert.Equal("322", mixer.Instance.GetComponentInChildren<RecipeUI>(true).Password);
                var played = new List<string>();
                foreach (string powder in new[] { "1", "3", "2", "2" })
                {
                    mixer.Instance.Locator.StartTask(mixer.Tasks.Single(t => t.task.name == "Pour" + powder), anna);
                    played.AddRange(Played(anna));
                }
                Assert.Equal(new[] { "Pour1", "MixFailed", "Pour3", "Pour2", "Pour2", "MixDone" }, played);
                Assert.Equal(1, Count(anna, "Tape"));
                Assert.Equal(new[] { "Pour1", "Pour2", "Pour3" }, mixer.Tasks.Select(t => t.task.name));
            });
        }

        /// <summary>The notes read 312; the keypad's key n enters digit n, a key once per code.</summary>
        [Fact]
        public void TheIntercomRaisesTheAlarmForAWrongCodeAndOpensForTheRightOneByItsKeypad()
        {
            MainThread.Run(() =>
            {
                // The intercom stands in the second zone, reached by the dev console; Anna walks in
                // from the street by the doors nearest to it.
                WorldSessionTests.StartWorld();
                try
                {
                    var first = R.game.world.CurrentZone;
                    var panel = GamePanel.SceneInstance;
                    ListenerTests.Click(panel, "DevButton");
                    Tap(KeyCode.BackQuote);
                    ListenerTests.Click(panel.GetComponentInChildren<DevConsoleUI>(), "Console/NextZone");
                    ShippedStoryTests.PlayUntil(() => R.game.world.CurrentZone != first && !panel.NextZoneTransition);
                    Tap(KeyCode.BackQuote);
                    var intercom = R.game.world.CurrentZone.AllProps.Single(p => p.Props.name == "Utility_Intercom");
                    Tap(KeyCode.Alpha1);
                    var anna = (Hero)R.game.world.squad.Heroes[0].Instance;
                    var door = NearestDoor(intercom);
                    var outside = door.RoomB == null ? null : new[] { door.RoomA, door.RoomB }.SelectMany(r => r.Props.OfType<DoorEntity>()).FirstOrDefault(d => d.RoomB == null);
                    if (outside != null)
                        DoorGateTests.WalkThroughDoor(outside);
                    DoorGateTests.WalkThroughDoor(door);
                    Frames(5);
                    var keypad = GamePanel.SceneInstance.locatorsParent.Find("IntercomButtons(Clone)");
                    var played = new List<string>();
                    foreach (char digit in "321" + "312")
                    {
                        keypad.Find("Key" + digit).GetComponent<CustomButton>().onClick.Invoke();
                        played.AddRange(Played(anna));
                    }
                    Assert.Equal(new[] { "PressKey", "PressKey", "PressKey", "IntercomAlarm", "PressKey", "PressKey", "PressKey", "IntercomOpen" }, played);
                    Assert.Equal(1, Count(anna, "Pistol"));
                    Assert.Equal(100, anna.Entity.Items.ReadableItems.Single(i => i.item.name == "Pistol").Durability);
                    Assert.DoesNotContain(intercom.Tasks, t => t.task.name == "IntercomOpen");
                }
                finally
                {
                    // The zone change saved the game.
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
