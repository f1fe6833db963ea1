/*
 * Drives the running world through its scene objects and checks how equipment moves between heroes
 * and the squad pool. It covers the exchange window's drop targets, tools a task puts in hand and
 * takes back, the flashlight's light and floor placement, and the slots held equipment keeps. Each
 * test runs on the main thread, starts a world and takes the squad's first two heroes through
 * Heroes. It advances the engine with the imported Frames helper, which gets a frame budget and a
 * condition; a condition of false is used to let frames pass. OpenExchange and TaskAtLocker set up
 * the exchange window and a task at a locker, and Drag builds the pointer data the drop handlers
 * read.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using static Game.Tests.TaskItemTests;

namespace Game.Tests
{
    /// <summary>The exchange window between heroes, equipment (tools, the flashlight, weapons) and
    /// the squad pool's room for them.</summary>
    public class EquipmentTests
    {
        /// <summary>
        /// Casts each squad hero's Instance to Hero and returns the first two in squad order; a
        /// squad with fewer than two heroes makes the index throw.
        /// </summary>
        private static (Hero anna, Hero boris) Heroes()
        {
            var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
            return (heroes[0], heroes[1]);
        }

        internal static PointerEventData Drag(Component image)
        {
            // The drop and drag handlers take the dragged object from pointerDrag, and the left
            // button makes it look like a primary-button drag.
            return new PointerEventData(EventSystem.current) { pointerDrag = image.gameObject, button = PointerEventData.InputButton.Left };
        }

        /// <summary>Anna selected and walked up beside Boris; her exchange button clicked.</summary>
        internal static ExchangeUI OpenExchange(Hero anna)
        {
            var panel = SceneObj<GamePanel>.SceneInstance;
            // Anna must be the selected character before the click, so that the move order and the
            // exchange button belong to her.
            SceneObj<CharacterMoveController>.SceneInstance.SelectCharacter(anna, false);
            // Boris is whichever hero is not Anna; First throws if the squad has no other hero.
            var boris = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).First(h => h != anna);
            // Clicks the point 1.5 units from Boris toward Anna, so she walks up beside him
            // instead of onto his spot.
            HeroControlTests.Click(Camera.main.WorldToScreenPoint(Vector3.MoveTowards(boris.transform.position, anna.transform.position, 1.5f)));
            // Waits up to 600 frames until she is within 2 units of him and her agent has no path
            // left, meaning she has stopped.
            Frames(600, () => Vector3.Distance(anna.transform.position, boris.transform.position) < 2f && !anna.Agent.hasPath);
            var buttons = panel.InventoryButton.GetComponentInChildren<RadialLayout>().transform;
            // The radial layout fills in its buttons after the selection, so this waits for a
            // first child before clicking one.
            Frames(10, () => buttons.childCount > 0);
            // The first Button under the layout is the one clicked as the exchange button.
            buttons.GetComponentInChildren<Button>().onClick.Invoke();
            // The as-cast gives null if the current window is not an exchange window, which
            // callers check with Assert.NotNull.
            return panel.CurrentWindow as ExchangeUI;
        }

        [Fact]
        public void ExchangeButtonOfTheSelectedHeroOpensTheExchangeWhereHerCoatDroppedOnTheOtherSwapsJackets()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, boris) = Heroes();
                var coat = Resources.Load<Item>("World/Coat");
                // Anna starts wearing a coat: it is put in her own pool and then attached as
                // outerwear from that pool.
                anna.Entity.Items.AddItems(new ItemInstance(coat, 1));
                anna.Ammo.AttachOuterwear(anna.Entity.Items[coat], anna.Entity.Items);
                var exchange = OpenExchange(anna);
                Assert.NotNull(exchange);
                var coatImage = exchange.transform.Find("Left/Equipment").GetComponentInChildren<ItemImage>();
                // Dropping her coat's image on Boris's equipment window moves the coat to him.
                exchange.transform.Find("Right/Equipment").GetComponent<EquipmentWindow>().OnDrop(Drag(coatImage));
                Assert.Same(coat, boris.Ammo.CurrentOuterwear);
                Assert.Null(anna.Ammo.CurrentOuterwear);
                // The right-hand equipment window now shows the coat's image, so the UI follows
                // the swap.
                Assert.Same(coat, exchange.transform.Find("Right/Equipment").GetComponentInChildren<ItemImage>().Item.item);

                exchange.OnCloseButton();
                // Two frames let the closed window be destroyed before the checks.
                Frames(2, () => false);
                Assert.Null(SceneObj<GamePanel>.SceneInstance.CurrentWindow);
                // Unity's overloaded == makes a destroyed component compare equal to null, which a
                // plain reference check would not see.
                Assert.True(exchange == null);
            });
        }

        [Fact]
        public void ARationDroppedOnTheOtherHerosItemInTheExchangeIsTradedNotDiscarded()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, boris) = Heroes();
                anna.Entity.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Ration"), 2));
                boris.Entity.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Note1"), 1));
                var images = OpenExchange(anna).GetComponentsInChildren<ItemImage>();
                // Images are told apart by item name and by the caption of the inventory they come
                // from, so Anna's ration and Boris's note are found.
                var ration = images.First(i => i.Item.item.name == "Ration" && i.FromInventory.Caption == "Anna");
                var note = images.First(i => i.Item.item.name == "Note1" && i.FromInventory.Caption == "Boris");
                // Begin drag, drop on the note, end drag: the full sequence the event system would
                // send for a drag.
                ration.OnBeginDrag(Drag(ration));
                note.OnDrop(Drag(ration));
                ration.OnEndDrag(Drag(ration));
                // Removing stays false, so dropping onto another hero's item does not mark the
                // ration to be discarded.
                Assert.False(ration.Removing);
            });
        }

        /// <summary>The locker of the room the selected hero walked into through its door, the hero
        /// selected, and the locker given the task.</summary>
        private static (PropsEntity locker, TaskInstance task) TaskAtLocker(Hero hero, string task)
        {
            // Takes the first Loot_Locker prop that already has tasks in the room
            // DoorGateTests.WalkThroughDoor returns; First throws if there is none.
            var locker = DoorGateTests.WalkThroughDoor().Props.First(p => p.Props.name == "Loot_Locker" && p.Tasks.Any());
            SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = hero;
            var instance = new TaskInstance(Resources.Load<Task>(task), locker);
            locker.Tasks.Add(instance);
            // The locator is rebuilt from the locker's task list so the added task can be started
            // through it.
            locker.Instance.UpdateTaskLocator(locker.Tasks);
            return (locker, instance);
        }

        private static GameObject ModelOf(Hero hero, string model)
        {
            // Searches inactive children too and matches by name prefix; returns null when no
            // child matches, which tests use to check a model was removed.
            var found = hero.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.StartsWith(model));
            return found == null ? null : found.gameObject;
        }

        [Fact]
        public void TaskNeedingTheCrowbarEquipsItShowsItInHandAndReturnsItWornWhenDone()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, _) = Heroes();
                var squad = R.game.world.squad.Items;
                // The instance AddItems returns is kept to compare by reference with the hero's
                // tool item.
                var crowbar = squad.AddItems(new ItemInstance(Resources.Load<ToolWeapon>("World/Crowbar")));
                var (locker, task) = TaskAtLocker(anna, "World/PryOpen");

                locker.Instance.Locator.StartTask(task, anna);
                // Waits for the task to be active and the crowbar model to be shown in hand;
                // ModelOf is checked for null first since the model may not exist yet.
                Frames(3000, () => anna.Entity.ActiveTask == task && ModelOf(anna, "CrowbarModel") != null && ModelOf(anna, "CrowbarModel").activeSelf);
                Assert.IsType<WeaponToolObject>(anna.Ammo.ToolObj);
                Assert.Same(crowbar, anna.Ammo.ToolItem);
                // While held, the crowbar is not listed among the pool's readable items.
                Assert.DoesNotContain(crowbar, squad.ReadableItems);
                Assert.True(ModelOf(anna, "CrowbarModel").activeSelf);

                Frames(3000, () => anna.Entity.ActiveTask == null);
                // Two more frames let the tool model be removed before checking that it is gone.
                Frames(2, () => false);
                Assert.Null(anna.Ammo.ToolObj);
                Assert.Null(ModelOf(anna, "CrowbarModel"));
                Assert.Contains(crowbar, squad.ReadableItems);
                // A durability of 1 to 99 means the task wore the crowbar down but did not break
                // it.
                Assert.InRange(crowbar.Durability, 1, 99);
            });
        }

        [Fact]
        public void TakingOffTheFlashlightKeepsTheCrowbarInHandOnItsOwnItem()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, _) = Heroes();
                var squad = R.game.world.squad.Items;
                var crowbar = squad.AddItems(new ItemInstance(Resources.Load<ToolWeapon>("World/Crowbar")));
                var flashlight = squad.AddItems(new ItemInstance(Resources.Load<Item>("World/Flashlight")));
                anna.Ammo.AttachToolWeapon(crowbar);
                anna.Ammo.AttachAccessory(flashlight);
                // Detaching the accessory must not release the tool slot: the crowbar stays held
                // and stays out of the pool's readable items.
                anna.Ammo.DetachAccessory();
                Assert.Same(crowbar, anna.Ammo.ToolItem);
                Assert.DoesNotContain(crowbar, squad.ReadableItems);
            });
        }

        [Fact]
        public void HeroTakingTheFlashlightWearsItItShinesInTheDarkAndGoesOffInALitRoom()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, _) = Heroes();
                var (locker, task) = TaskAtLocker(anna, "World/TakeFlashlight");

                locker.Instance.Locator.StartTask(task, anna);
                // The accessory object appears first; HasFlashlight is then waited on separately,
                // for up to 100 frames.
                Frames(3000, () => anna.Ammo.AccessoryObj != null);
                Frames(100, () => anna.HasFlashlight);
                var flashlight = Assert.IsType<CursorFlashlight>(anna.Ammo.AccessoryObj);
                Assert.Same(Resources.Load<Item>("World/Flashlight"), anna.Ammo.CurrentAccessory);
                Assert.True(anna.HasFlashlight);
                Assert.True(flashlight.Model.activeSelf);

                // She steps out and back into her room, now lit: the flashlight goes off.
                var room = anna.Entity.CurrentRoom;
                room.IsLightOn = true;
                // Clearing the room and setting it back makes Anna enter the now lit room again.
                anna.Entity.CurrentRoom = null;
                anna.Entity.CurrentRoom = room;
                // Up to 1000 frames for the flashlight to switch off and its model to hide.
                Frames(1000, () => !anna.HasFlashlight);
                Assert.False(anna.HasFlashlight);
                Assert.False(flashlight.Model.activeSelf);
            });
        }

        [Fact]
        public void AHeroAloneInADarkRoomLightsItsGeneratorWithTheFlashlightHeStartsWith()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, boris) = Heroes();
                // The starting world gives Anna the flashlight already on.
                Assert.True(anna.HasFlashlight);
                // Anna walks to the generator in the other building; Boris stays behind.
                var generator = R.game.world.CurrentZone.AllProps.OfType<GeneratorEntity>().First();
                // Clicks 1.5 units in front of the generator along -z so Anna walks to it, then
                // waits for its locator to report light.
                HeroControlTests.Click(Camera.main.WorldToScreenPoint(generator.Instance.transform.position + new Vector3(0f, 0f, -1.5f)));
                Frames(1000, () => generator.Instance.Locator.IsLight);
                // The room itself stays dark and Boris is not in it, so the light the locator sees
                // comes from Anna's flashlight.
                Assert.False(generator.room.IsLightOn);
                Assert.NotSame(generator.room, boris.Entity.CurrentRoom);
                Assert.True(generator.Instance.Locator.IsLight);

                // Under the mouse its Refuel button shows.
                InspectorFogHoverTests.PointAt(generator);
                var locators = SceneObj<GamePanel>.SceneInstance.locatorsParent;
                Frames(300, () => locators.GetComponentsInChildren<TaskLocatorButton>().Any());
                // Single requires exactly one task button to show, and that one must be Refuel.
                Assert.Equal("Refuel", locators.GetComponentsInChildren<TaskLocatorButton>().Single().CurrentTask.task.name);
            });
        }

        [Fact]
        public void FloorTaskPutsTheFlashlightDownForItsTimeAndItIsTakenBackAfter()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, _) = Heroes();
                var give = new AttachEquipmentAction(Resources.Load<Equipment>("World/Flashlight"), false);
                // Members.Set fills the action's addToInventory field by name before the hero
                // handles it.
                anna.Entity.HandleAction(Members.Set(give, "addToInventory", true));
                Frames(100, () => anna.HasFlashlight);
                var flashlight = (CursorFlashlight)anna.Ammo.AccessoryObj;
                // The bone the flashlight hangs from while worn is kept to check that it goes back
                // there.
                var bone = flashlight.Parent;
                var (locker, task) = TaskAtLocker(anna, "World/SearchFloor");

                locker.Instance.Locator.StartTask(task, anna);
                // During the floor task the flashlight is reparented to the model's own transform.
                Frames(3000, () => flashlight.Parent == anna.Model.transform);
                Assert.Same(task, anna.Entity.ActiveTask);
                // Its y position is 0.08, compared to three decimal places.
                Assert.Equal(0.08f, flashlight.Position.y, 3);
                Frames(3000, () => anna.Entity.ActiveTask == null);
                Frames(5, () => false);
                // Five frames after the task ends, the flashlight is back on the same bone at zero
                // offset.
                Assert.Same(bone, flashlight.Parent);
                Assert.Equal(Vector3.zero, flashlight.Position);
            });
        }

        [Fact]
        public void PistolShotDuringItsTaskShowsTheMuzzleFlashAndLeavesNoLockParticlesOffADoor()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, _) = Heroes();
                R.game.world.squad.Items.AddItems(new ItemInstance(Resources.Load<ToolWeapon>("World/Pistol")));
                var (locker, task) = TaskAtLocker(anna, "World/ShootLock");

                locker.Instance.Locator.StartTask(task, anna);
                // Waits until the task is active and its lifetime has started counting down, so
                // the shot comes in the middle of the task.
                Frames(3000, () => anna.Entity.ActiveTask == task && task.lifeTime.remainTime < task.lifeTime.time);
                Assert.IsType<PistolObject>(anna.Ammo.ToolObj);
                // The shot clip's animation event, as the engine sends it to the animator's object.
                anna.Animator.SendMessage("ShotParticlesEvent", null);
                Assert.True(ModelOf(anna, "Shot").activeSelf);
                // The locker has no particle system under it after the shot.
                Assert.Empty(locker.Instance.GetComponentsInChildren<ParticleSystem>());

                Frames(3000, () => anna.Entity.ActiveTask == null);
                Frames(2, () => false);
                Assert.Null(anna.Ammo.ToolObj);
                // Once the task ends, the pistol object and its Shot model are both gone.
                Assert.Null(ModelOf(anna, "Shot"));
            });
        }

        [Fact]
        public void EquipActionTakesTheMostWornSoundToolWhichHoldsItsSlotInEveryPoolUntilPutBack()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, _) = Heroes();
                var crowbar = Resources.Load<ToolWeapon>("World/Crowbar");
                var squad = R.game.world.squad.Items;
                // A crowbar at durability 0 is in the pool, and the equip action does not take it.
                squad.AddItems(new ItemInstance(crowbar)).Durability = 0;
                anna.Entity.HandleAction(new AttachEquipmentAction(crowbar, false));
                Assert.Null(anna.Ammo.ToolObj);

                var worn = squad.AddItems(new ItemInstance(crowbar));
                worn.Durability = 40;
                squad.AddItems(new ItemInstance(crowbar));
                // With a crowbar at 40 and a new one also in the pool, the action takes the one at
                // 40.
                anna.Entity.HandleAction(new AttachEquipmentAction(crowbar, false));
                Assert.Same(worn, anna.Ammo.ToolItem);
                Assert.DoesNotContain(worn, squad.ReadableItems);

                // A pouch's five slots: four coats and the held crowbar fill them.
                var pouch = new ItemsPool(5);
                for (int i = 0; i < 4; i++)
                    pouch.AddItems(new ItemInstance(Resources.Load<Item>("World/Coat"), 1));
                var ration = new ItemInstance(Resources.Load<Item>("World/Ration"), 1);
                // While the crowbar is held, the ration finds no free slot in the pouch.
                Assert.False(pouch.HasFreeSlots(ration));

                anna.Entity.HandleAction(new DetachEquipmentAction { Equipment = crowbar });
                Assert.Null(anna.Ammo.ToolObj);
                Assert.Contains(worn, squad.ReadableItems);
                // Putting the crowbar back frees the pouch's fifth slot as well.
                Assert.True(pouch.HasFreeSlots(ration));
            });
        }

        [Fact]
        public void CoatFromThePoolDroppedOnABusyHerosEquipmentIsRefusedAndWornOnceHeIsFree()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var (anna, boris) = Heroes();
                var coat = Resources.Load<Item>("World/Coat");
                R.game.world.squad.Items.AddItems(new ItemInstance(coat, 1));
                var exchange = OpenExchange(anna);
                var borisWindow = exchange.transform.Find("Right/Equipment").GetComponent<EquipmentWindow>();
                // Single fails unless exactly one image in the left pool holds the coat; the
                // lookup runs again before each drop.
                Func<ItemImage> coatImage = () => exchange.transform.Find("Left/Pool").GetComponentsInChildren<ItemImage>().Single(i => i.Item.item == coat);

                boris.Entity.HandleAction(new StartTaskAction(new TaskInstance(Resources.Load<Task>("World/Search"), boris.Entity)));
                // Boris gets a Search task on himself, and one frame lets it start.
                Frames(1, () => false);
                borisWindow.OnDrop(Drag(coatImage()));
                // Busy with the task, he refuses the coat.
                Assert.Null(boris.Ammo.CurrentOuterwear);

                boris.Entity.HandleAction(new StopTaskAction());
                // Once the task is stopped and a frame has passed, the same drop is accepted.
                Frames(1, () => false);
                borisWindow.OnDrop(Drag(coatImage()));
                Assert.Same(coat, boris.Ammo.CurrentOuterwear);
                // The worn coat has left the squad pool's readable items.
                Assert.DoesNotContain(R.game.world.squad.Items.ReadableItems, i => i.item == coat);
            });
        }
    }
}
