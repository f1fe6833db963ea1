/*
 * Walks heroes through doors and the zone gate, and drags an item out of the inventory, using
 * ground clicks, task starts and UI events much as a player would. WalkThroughDoor is shared: it
 * clicks on a door, waits until the rooms on both sides are available, and returns the room the
 * hero started in. The load test and the zone-gate test run ClearWorld in a finally block, so a
 * saved or changed world does not carry into later tests.
 */
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Game.Tests.TaskItemTests;

namespace Game.Tests
{
    /// <summary>Doors, the zone gate and the props behind them, through the player's clicks.</summary>
    public class DoorGateTests
    {
        /// <summary>Walks the selected hero by a ground click to the given door (by default the
        /// outside door of the room she stands in) and returns her room once the door has opened
        /// the rooms on its sides.</summary>
        internal static RoomEntity WalkThroughDoor(DoorEntity door = null)
        {
            // The door is found from the selected hero's current room, read before she moves.
            var hero = InputController.CurrentCharacter;
            var room = hero.Entity.CurrentRoom;
            // By default, the room's first door with no RoomB, i.e. one with a room on only one
            // side.
            door = door ?? room.Props.OfType<DoorEntity>().First(d => d.RoomB == null);
            HeroControlTests.Click(Camera.main.WorldToScreenPoint(door.Instance.transform.position));
            // Frames is handled the condition that RoomA is available, and RoomB too when there is
            // one, with 600 as its frame count.
            Frames(600, () => door.RoomA.IsAvailable && (door.RoomB == null || door.RoomB.IsAvailable));
            // Returns the room read before the walk, the one she started in, not the one she ends
            // in.
            return room;
        }

        [Fact]
        public void HeroWalkedThroughADoorOpensTheRoomAlsoInALoadedWorld()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    // Saves first, so the world loaded next comes from this save.
                    GameSessionControllersAggregator.Save();
                    // The main menu's Continue.
                    typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, true);
                    var old = R.game;
                    MainMenuScene.LoadWorldScene();
                    // The new session shows up as a different R.game. RunUntilStarted then waits
                    // for the world to start, and wasLoaded confirms it came from the save.
                    Frames(300, () => !ReferenceEquals(R.game, old));
                    Assert.True(WorldScene.RunUntilStarted(3000));
                    Assert.True(R.game.Dungeon.wasLoaded);

                    var anna = (Hero)R.game.world.squad.Heroes.First().Instance;
                    var room = anna.Entity.CurrentRoom;
                    // In the loaded world her room starts closed, and its props that have tasks
                    // are inactive.
                    Assert.False(room.IsAvailable);
                    var props = room.Props.Where(p => p.Tasks.Any()).ToList();
                    Assert.All(props, p => Assert.False(p.Instance.gameObject.activeSelf));

                    Assert.Same(room, WalkThroughDoor());
                    Assert.True(room.IsAvailable);
                    // Opening the room brings the task props' locators back.
                    Assert.All(props, p => Assert.True(p.Instance.Locator.isActiveAndEnabled));
                }
                finally
                {
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        [Fact]
        public void TwoPropsAreSearchedByTwoHeroesOnceTheDoorOpensTheirRoom()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld(3131);
                var room = WalkThroughDoor();
                var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
                var locker = room.Props.First(p => p.Props.name == "Loot_Locker");
                var desk = room.Props.First(p => p.Tasks.Any(t => t.task.name == "SearchDesk"));
                var search = locker.Tasks.Single();
                var searchDesk = desk.Tasks.Single(t => t.task.name == "SearchDesk");

                var exceptions = new System.Collections.Generic.List<string>();
                // Exceptions raised inside engine callbacks are logged, not thrown into the test,
                // so they are collected here and checked after the wait.
                Application.LogCallback collect = (message, trace, type) => { if (type == LogType.Exception) exceptions.Add(message + trace); };
                Application.logMessageReceived += collect;
                locker.Instance.Locator.StartTask(search, heroes[0]);
                // Alpha2 selects the second hero, so the second search is started under her
                // control.
                MenuTests.Tap(KeyCode.Alpha2);
                Assert.Same(heroes[1], InputController.CurrentCharacter);
                desk.Instance.Locator.StartTask(searchDesk, heroes[1]);
                // Waits until the locker has no tasks left and the second hero holds Note1.
                Frames(3000, () => !locker.Tasks.Any() && heroes[1].Entity.Items.ReadableItems.Any(i => i.item.name == "Note1"));
                Application.logMessageReceived -= collect;
                Assert.Empty(exceptions);
                Assert.Contains(heroes[0].Entity.Items.ReadableItems, i => i.item.name == "Ration");
                Assert.Contains(heroes[1].Entity.Items.ReadableItems, i => i.item.name == "Note2");
            });
        }

        [Fact]
        public void ZoneGateIsPassedByItsTaskAfterAGroundClickWalk()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld(3131);
                try
                {
                    var anna = (Hero)InputController.CurrentCharacter;
                    WalkThroughDoor();
                    var gate = R.game.world.CurrentZone.Blockers.First();
                    var first = R.game.world.CurrentZone;
                    Vector3 start = anna.transform.position, end = gate.Instance.transform.position;
                    // Eight clicks, spread along the line from the hero to the gate, each followed
                    // by 200 play steps. Each click is therefore a short walk. The hero must end
                    // within 2 units of the gate before its task is started.
                    for (int step = 1; step <= 8; step++)
                    {
                        HeroControlTests.Click(Camera.main.WorldToScreenPoint(Vector3.Lerp(start, end, step / 8f)));
                        ShippedStoryTests.PlayUntil(() => false, 200);
                    }
                    Assert.True(Vector3.Distance(anna.transform.position, end) < 2f, anna.transform.position + " to " + end);
                    gate.Instance.Locator.StartTask(gate.Tasks.Single(), anna);
                    Frames(3000, () => R.game.world.CurrentZone != first);
                    // Passing the gate moves the squad to the world's second zone.
                    Assert.Same(R.game.world.ZoneEntities[1], R.game.world.CurrentZone);
                }
                finally
                {
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        [Fact]
        public void ItemDiscardedOverNothingBecomesAPouchInTheWorld()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = (Hero)InputController.CurrentCharacter;
                WalkThroughDoor();
                // Two rations are added so the inventory window shows one to drag.
                anna.Entity.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Ration"), 2));
                var panel = SceneObj<GamePanel>.SceneInstance;
                panel.InventoryButton.onClick.Invoke();
                Frames(200, () => panel.CurrentWindow != null);
                var ration = panel.inventoryWindow.GetComponentsInChildren<ItemImage>().Single(i => i.Item.item.name == "Ration");
                // A left-button drag is begun and ended with no drop target, which discards the
                // item. The test then waits while the item's Removing state lasts.
                var drag = new PointerEventData(EventSystem.current) { pointerDrag = ration.gameObject, button = PointerEventData.InputButton.Left };
                ration.OnBeginDrag(drag);
                ration.OnEndDrag(drag);
                Frames(400, () => !ration.Removing);
                panel.inventoryWindow.OnCloseButton();
                Frames(200, () => panel.CurrentWindow == null);
                // The discard leaves exactly one Loot_Pouch prop, active in the scene, and the
                // hero no longer holds a ration.
                var pouch = R.game.world.AllProps.Single(p => p.Props.name == "Loot_Pouch");
                Assert.True(pouch.Instance.gameObject.activeInHierarchy);
                Assert.False(anna.Entity.Items.ReadableItems.Any(i => i.item.name == "Ration"));
            });
        }
    }
}
