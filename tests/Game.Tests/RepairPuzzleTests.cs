using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>Repair at a workbench through the tools window.</summary>
    public class RepairPuzzleTests
    {
        private static void RunFrames(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
                EngineHost.Frame();
        }

        /// <summary>Starts the world's workbench task with Anna, which opens the tools window at the
        /// workbench; returns the window.</summary>
        private static ToolsWindow OpenAtWorkbench(CharacterEntity hero)
        {
            var workbench = R.game.world.CurrentZone.AllProps.First(p => p.Props.name == "Utility_Workbench");
            hero.HandleAction(new StartTaskAction(workbench.Tasks[0]));
            RunFrames(10);
            return GamePanel.SceneInstance.toolsWindow;
        }

        private static ToolItemImage ToolImage(ToolsWindow window, ItemInstance tool)
        {
            return window.transform.Find("Scroll/Content").GetComponentsInChildren<ToolItemImage>().Single(i => i.Item == tool);
        }

        [Fact]
        public void WorkbenchRepairsABrokenToolWithTheRecipeFromTheSquadsStock()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var axe = R.game.world.squad.Items.AddItems(new ItemInstance(Resources.Load<ToolWeapon>("World/Axe")));
                axe.Durability = 20;
                var tape = Resources.Load<Item>("World/Tape");
                // The selection InputController makes (it is not in the world scene yet).
                CharacterMoveController.SceneInstance.SelectCharacter((Hero)anna.Instance, false);
                R.game.world.squad.Items.AddItems(new ItemInstance(tape, 2));

                // Clips are not data here: the repair sound gets one, as a player build's settings have.
                var repairSound = new SoundConfig();
                repairSound.clips.Add(new AudioClipStruct { clip = new AudioClip { length = 5f } });
                B.gameSettings.soundSettings.repairSound = repairSound;

                var window = OpenAtWorkbench(anna);
                Assert.True(window.gameObject.activeSelf);
                Assert.Same(window, GamePanel.SceneInstance.CurrentWindow);

                Click(ToolImage(window, axe).gameObject);
                var repair = window.GetComponentInChildren<RepairWindow>();
                Assert.True(repair.transform.Find("Craft").GetComponent<Button>().interactable);
                Assert.Equal(2, repair.transform.Find("Required").GetComponentsInChildren<ItemImage>().Length
                    + repair.transform.Find("InStock").GetComponentsInChildren<ItemImage>().Length);

                Click(repair, "Craft");
                RunFrames(5);
                Assert.True(RepairWindow.isRepairing);
                for (int frame = 0; frame < 1000 && RepairWindow.isRepairing; frame++)
                    EngineHost.Frame();
                Assert.False(RepairWindow.isRepairing);
                Assert.Equal(100, axe.Durability);
                Assert.Equal(1, R.game.world.squad.Items.ReadableItems.Where(i => i.item == tape).Sum(i => i.Amount));
            });
        }

        [Fact]
        public void ShortRecipeLocksTheCraftButtonAndDurabilityChangesTheMostWornCopy()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var axeItem = Resources.Load<ToolWeapon>("World/Axe");
                var worn = R.game.world.squad.Items.AddItems(new ItemInstance(axeItem));
                var fresh = R.game.world.squad.Items.AddItems(new ItemInstance(axeItem));
                worn.Durability = 50;
                fresh.Durability = 100;

                // No tape in stock: the recipe is shown short and the craft button stays locked.
                var window = OpenAtWorkbench(anna);
                Click(ToolImage(window, worn).gameObject);
                var repair = window.GetComponentInChildren<RepairWindow>();
                Assert.False(repair.transform.Find("Craft").GetComponent<Button>().interactable);
                Assert.Contains(repair.transform.Find("InStock").GetComponentsInChildren<ItemImagePlaceRepairWindow>(),
                    place => place.transform.Find("Red").gameObject.activeSelf);

                // A percentage of the maximum, taken from the most worn copy only.
                FullSerializer.fsData data;
                FullSerializer.fsJsonParser.Parse("{ \"$type\": \"Balance.ChangeEquipmentDurability\", \"item\": \"World/Axe\", \"deltaPercent\": -25 }", out data).AssertSuccess();
                ICharacterModifyAction action = null;
                new FullSerializer.fsSerializer().TryDeserialize(data, ref action).AssertSuccess();
                anna.HandleAction(action);
                Assert.Equal(25, worn.Durability);
                Assert.Equal(100, fresh.Durability);
            });
        }
    }
}
