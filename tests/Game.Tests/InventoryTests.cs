/*
 * Checks the squad inventory window that the HUD button opens. Dropping an item on a hero reserves
 * it, and the hero uses it after the window closes. Releasing an item over nothing discards it
 * into a Loot_Pouch unless its message is clicked, and picking the pouch up returns the stack. A
 * hero in coma shows an overlay, and item locks, unlocks and random removal are handled by the
 * entity's actions. OpenInventory prepares the shared state and drags are simulated with a built
 * PointerEventData.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TaskItemTests;

namespace Game.Tests
{
    /// <summary>The squad inventory window the session makes: opening it from the HUD, using,
    /// discarding and handing on items.</summary>
    public class InventoryTests
    {
        private static int Rations(CharacterEntity hero)
        {
            // Adds up the amounts of every readable stack named Ration, so split stacks still
            // count together.
            return hero.Items.ReadableItems.Where(i => i.item.name == "Ration").Sum(i => i.Amount);
        }

        /// <summary>The world with Anna selected, two rations in the squad's pool and the inventory
        /// opened by the HUD button.</summary>
        private static (CommonInventory window, Hero anna, Hero boris) OpenInventory()
        {
            WorldSessionTests.StartWorld();
            var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
            // Anna is selected through the move controller directly, not by hotkey.
            SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = heroes[0];
            heroes[0].Entity.Items.AddItems(new ItemInstance(Resources.Load<Item>("World/Ration"), 2));
            var panel = SceneObj<GamePanel>.SceneInstance;
            panel.InventoryButton.onClick.Invoke();
            // Opening the window is not immediate, so the helper waits up to 200 frames for the
            // panel to report a current window.
            Frames(200, () => panel.CurrentWindow != null);
            return (panel.inventoryWindow, heroes[0], heroes[1]);
        }

        private static PointerEventData Drag(Component image)
        {
            // pointerDrag names the dragged image's object, which is how a drop target learns what
            // was dropped.
            return new PointerEventData(EventSystem.current) { pointerDrag = image.gameObject, button = PointerEventData.InputButton.Left };
        }

        [Fact]
        public void RationDroppedOnAHeroInTheInventoryIsEatenWhenItCloses()
        {
            MainThread.Run(() =>
            {
                var (window, anna, _) = OpenInventory();
                Assert.Same(window, SceneObj<GamePanel>.SceneInstance.CurrentWindow);
                Assert.True(R.game.scheduler.IsStopped());
                var ration = window.GetComponentsInChildren<ItemImage>().Single(i => i.Item.item.name == "Ration");
                var icon = window.GetComponentsInChildren<CharacterIconInventory>().Single(i => i.CurrentCharacter == anna);

                // Dropping one of the two rations on Anna takes it out of the readable count (2 to
                // 1) and reserves its use task. After the window closes she runs that task, and
                // the count stays 1.
                icon.OnDrop(Drag(ration));
                Assert.Equal(1, Rations(anna.Entity));
                Assert.Same(ration.Item.item.UseTask, anna.Entity.PotentialItemToUse);

                window.OnCloseButton();
                Frames(200, () => !window.gameObject.activeSelf);
                Assert.Null(SceneObj<GamePanel>.SceneInstance.CurrentWindow);
                Frames(200, () => anna.Entity.ActiveTask != null);
                Assert.Same(ration.Item.item.UseTask, anna.Entity.ActiveTask.task);
                Assert.Equal(1, Rations(anna.Entity));
            });
        }

        [Fact]
        public void ItemReleasedOverNothingIsDiscardedIntoAPouchUnlessItsMessageIsClicked()
        {
            MainThread.Run(() =>
            {
                var (window, anna, _) = OpenInventory();
                var ration = window.GetComponentsInChildren<ItemImage>().Single(i => i.Item.item.name == "Ration");
                // Beginning and ending a drag with no drop target marks the item as being removed
                // and shows its message. Clicking the Remove button on that message cancels the
                // removal.
                ration.OnBeginDrag(Drag(ration));
                ration.OnEndDrag(Drag(ration));
                Assert.True(ration.Removing);
                // The message's click keeps the item.
                ration.GetComponentsInChildren<Button>().Single(b => b.name == "Remove").onClick.Invoke();
                Assert.False(ration.Removing);

                int props = anna.Entity.room.Props.Count;
                ration.OnBeginDrag(Drag(ration));
                ration.OnEndDrag(Drag(ration));
                // The second release is left alone and the discard completes within 400 frames.
                // Both rations go, and the room gains one prop, a Loot_Pouch.
                Frames(400, () => !ration.Removing);
                Assert.Equal(0, Rations(anna.Entity));
                var pouch = anna.Entity.room.Props.Last();
                Assert.Equal(props + 1, anna.Entity.room.Props.Count);
                Assert.Equal("Loot_Pouch", pouch.Props.name);
                // Picking the pouch up gives the stack back.
                window.OnCloseButton();
                Frames(200, () => !window.gameObject.activeSelf);
                // WalkThroughDoor returns the room it reached, which must be the pouch's room. The
                // pouch task is then started directly for Anna, and the stack of 2 comes back
                // within 3000 frames.
                Assert.Same(pouch.room, DoorGateTests.WalkThroughDoor());
                pouch.Instance.Locator.StartTask(pouch.Tasks.Single(), anna);
                Frames(3000, () => Rations(anna.Entity) > 0);
                Assert.Equal(2, Rations(anna.Entity));
            });
        }

        [Fact]
        public void ItemDroppedOnAnotherHeroIsHisToUseAndHeHoldsOnlyOne()
        {
            MainThread.Run(() =>
            {
                var (window, anna, boris) = OpenInventory();
                var ration = window.GetComponentsInChildren<ItemImage>().Single(i => i.Item.item.name == "Ration");
                var icon = window.GetComponentsInChildren<CharacterIconInventory>().Single(i => i.CurrentCharacter == boris);

                // The ration is dropped on Boris twice, but only one is taken from Anna (2 to 1),
                // and nothing is reserved for her.
                icon.OnDrop(Drag(ration));
                icon.OnDrop(Drag(ration));
                Assert.Equal(1, Rations(anna.Entity));
                Assert.Null(anna.Entity.PotentialItemToUse);

                window.OnCloseButton();
                Frames(200, () => boris.Entity.ActiveTask != null);
                Assert.Same(ration.Item.item.UseTask, boris.Entity.ActiveTask.task);
                Assert.Null(anna.Entity.ActiveTask);
                Assert.Equal(1, Rations(anna.Entity));
            });
        }

        [Fact]
        public void AHeroFallenInTheColdShowsHisComaOverlayInTheInventoryOpenedByI()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var boris = R.game.world.squad.Heroes[1];
                // Boris walks out of the building and falls in the cold; Anna is selected again.
                Frames(10, () => false);
                MenuTests.Tap(KeyCode.Alpha2);
                HeroControlTests.Click(Camera.main.WorldToScreenPoint(boris.Instance.transform.position + new Vector3(0f, 0f, 3f)));
                ShippedStoryTests.PlayUntil(() => boris.Instance.IsInAnabiosis, 20000);
                Assert.Null(boris.CurrentRoom);
                MenuTests.Tap(KeyCode.Alpha1);

                MenuTests.Tap(KeyCode.I);
                var panel = SceneObj<GamePanel>.SceneInstance;
                Frames(200, () => panel.CurrentWindow != null);
                // Five more frames run so the icons can refresh after the window opens.
                Frames(5, () => false);
                var icon = panel.inventoryWindow.GetComponentsInChildren<CharacterIconInventory>().Single(i => i.CurrentCharacter == boris.Instance);
                Assert.True(icon.anabiosisIcon.gameObject.activeInHierarchy);
                Assert.Equal("TaskUse", icon.anabiosisIcon.Texture.name);
                // The overlay uses the TaskUse texture. None of the graphics in his outerwear slot
                // take raycasts, so nothing can be dropped there.
                Assert.All(MenuTests.Get<ItemImagePlace>(icon, "outerwearPlace").GetComponentsInChildren<Graphic>(), g => Assert.False(g.raycastTarget));
            });
        }

        [Fact]
        public void RandomRemoveDropsAStackIntoAPouchAndUnlockReleasesEveryLock()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                var ration = Resources.Load<Item>("World/Ration");
                anna.Items.AddItems(new ItemInstance(ration, 3));
                // Two locks of one ration each leave 1 of the 3 readable.
                anna.HandleAction(new LockItemAction { items = new[] { new ItemInstance(ration, 1) } });
                anna.HandleAction(new LockItemAction { items = new[] { new ItemInstance(ration, 1) } });
                Assert.Equal(1, Rations(anna));

                // One unlock with a plain ration instance releases both locks: all 3 are readable
                // again and no lock contexts remain.
                anna.HandleAction(new UnlockItemsAction { items = new[] { new ItemInstance(ration) } });
                Assert.Equal(3, Rations(anna));
                Assert.Empty(anna.GetLockContexts(new ItemInstance(ration)));

                int props = anna.room.Props.Count;
                // A random RemoveItemsAction drops the whole stack of 3 into a new Loot_Pouch in
                // her room.
                anna.HandleAction(Members.Set(new RemoveItemsAction(), "random", true));
                Assert.Equal(0, Rations(anna));
                Assert.Equal(props + 1, anna.room.Props.Count);
                Assert.Equal("Loot_Pouch", anna.room.Props.Last().Props.name);
            });
        }
    }
}
