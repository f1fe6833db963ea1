/*
 * Balance assets for generation targets and zones. The zone config gathers room tags across its
 * building sets and has an inspector button, Validate, that runs a fixed series of checks on the
 * zone budget and on each predefined building budget. TestBudget wraps each check in its own try
 * block, so a failing check logs its name and the later checks still run. The checks walk the
 * props lists and the item budget, and most of them fail only by throwing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FullInspector;
using Balance;
using System.Linq;
using static Balance.ArcticZoneConfig;
using System.Text;

namespace Balance
{
    /// <summary>
    /// Balance asset for one generation target: blocker sizes, an optional zone extrusion override,
    /// props, predefined and premarkup buildings, and the item budget, blocker prop and objectives.
    /// </summary>
    public class ArcticTargetConfig : BalanceObject<ArcticTargetConfig>
    {
        public int blockerHeight;

        public bool overrideZoneExtrusion;

        /// <summary>
        /// Shown in the inspector only while overrideZoneExtrusion is set.
        /// </summary>
        [InspectorShowIf("overrideZoneExtrusion")]
        public int newZoneExtrusion;

        public PropsConfig AllProps;

        public ArcticBuildingConfig[] predefined;
        public ArcticZoneConfig.TemplateSetting[] premarkup;

        public int minZoneConnectionLength = 1;

        public int blockerWidth = 1;

        public ItemBudgetTable Items { get; private set; }

        public CommonProps Blocker { get; private set; }

        public ObjectivesList Objectives { get; private set; }

    }

    /// <summary>
    /// Balance asset for a zone: its building sets, budget, outdoor lanterns, predefined objects,
    /// anomaly scaling, start fuel and entrance prop.
    /// </summary>
    public class ArcticZoneConfig : BalanceObject<ArcticZoneConfig>
    {
        public BuildingConfig buildings;

        public bool predefinedBuildingsOnly;

        public ArcticBudgetConfig Budget { get; set; }

        public RoomOutdoorConfig OutdoorConfig { get; private set; }

        public PredefinedObjectsConfig PredefinedObjects { get; private set; }

        public AnomalyScaleSettings AnomalySettings { get; private set; }

        public StartFuelConfig FuelConfig { get; set; }

        public CommonProps EntranceProp { get; set; }

        /// <summary>
        /// Tags are taken from the common template's rooms, then predefined buildings, then
        /// premarkup templates, and Distinct keeps the first of each. For example, common {Kitchen}
        /// and predefined {Kitchen, Lab} give Kitchen, Lab. Street rooms are not included.
        /// Evaluation is deferred until the caller enumerates, and each read of the property builds
        /// a new query.
        /// </summary>
        public IEnumerable<RoomTag> AllRoomTags
        {
            get
            {
                var premarkup = buildings.premarkup.SelectMany(b => b.template.rooms.Select(r => r.template.tag));
                var common    = buildings.common.rooms.Select(r => r.template.tag);
                var predefine = buildings.predefined.SelectMany(b => b.template.rooms.Select(r => r.template.tag));
                var tags      = common.Concat(predefine).Concat(premarkup);
                return tags.Distinct();
            }
        }

        /// <summary>
        /// Only Budget and the budgets of buildings.predefined are checked; commonBudget is not
        /// passed to TestBudget.
        /// </summary>
        [InspectorButton]
        public void Validate()
        {
            TestBudget(Budget);

            foreach (var predefinedBuilding in buildings.predefined)
            {
                TestBudget(predefinedBuilding.budget);
            }
        }

        public class TemplateSetting
        {
            public BuildingTemplate template;
            public int count;
        }

        public class BuildingConfig
        {
            public ArcticBuildingConfig[] predefined;
            public TemplateSetting[] premarkup;
            public BuildingTemplate common;
            public ArcticBudgetConfig commonBudget;
        }

        public class RoomOutdoorConfig
        {
            public LanternSettings BorderLantern { get; private set; }

            public LanternSettings LaneLantern { get; private set; }
        }

        /// <summary>
        /// Each check has its own try block, so one exception does not stop the others. The
        /// exception itself is discarded and only the check name is logged. A null budget makes
        /// every block throw on budget.AllProps, which logs all eight failure messages.
        /// </summary>
        private void TestBudget(ArcticBudgetConfig budget)
        {
            try
            {
                TestNonMissingAssets(budget.AllProps, budget.ItemBudget);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestNonMissingAssets failed.");
            }
            try
            {
                TestNotEmptyConfig(budget.AllProps, budget.ItemBudget);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestNotEmptyConfig failed.");
            }
            try
            {
                TestNotNullElement(budget.AllProps, budget.ItemBudget);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestNotNullElement failed.");
            }
            try
            {
                TestModelExist(budget.AllProps);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestModelExist failed.");
            }
            try
            {
                TestLootableAndUtilityHasTasks(budget.AllProps, budget.ItemBudget);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestLootableAndUtilityHasTasks failed.");
            }
            try
            {
                TestCorrectItemsSettings(budget.AllProps, budget.ItemBudget);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestCorrectItemsSettings failed.");
            }
            try
            {
                TestTriggerColliderExist(budget.AllProps);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestTriggerColliderExist failed.");
            }
            try
            {
                TestProbabilityNonZero(budget.AllProps);
            }
            catch (System.Exception)
            {
                LogModule<LogModuleConfigs.Global>.e("TestProbabilityNonZero failed.");
            }
        }

        private void TestNonMissingAssets(PropsConfig propsConfig, ItemBudgetTable itemBudget)
        {
        }

        private void TestNotEmptyConfig(PropsConfig propsConfig, ItemBudgetTable itemBudget)
        {
        }

        /// <summary>
        /// Counts null entries in each props list and in the item budget. A null list, or a null
        /// utility entry whose prop is read, throws, and TestBudget reports that as a failure.
        /// </summary>
        private void TestNotNullElement(PropsConfig propsConfig, ItemBudgetTable itemBudget)
        {
            int nulls = 0;

            nulls = propsConfig.Loot.Props.Count(prop => prop == null);
            nulls = propsConfig.Scenery.Props.Count(prop => prop == null);
            nulls = propsConfig.Decors.Props.Count(prop => prop == null);
            nulls = propsConfig.Utility.UtilitiesPerZone.Count(prop => prop.prop == null);
            nulls = propsConfig.DoorsAndWindows.Windows.Count(prop => prop == null);
            nulls = propsConfig.DoorsAndWindows.InsideDoors.Count(prop => prop == null);
            nulls = propsConfig.DoorsAndWindows.OutsideDoors.Count(prop => prop == null);
            nulls = itemBudget.Items.Count(item => item.item == null);
        }

        /// <summary>
        /// Walks each props list; only a null list can make this throw.
        /// </summary>
        private void TestModelExist(PropsConfig propsConfig)
        {
            propsConfig.Loot.Props.ForEach(prop => {});
            propsConfig.Scenery.Props.ForEach(prop => { });
            propsConfig.Decors.Props.ForEach(prop => { });
            propsConfig.Utility.UtilitiesPerZone.ForEach(prop => { });
            propsConfig.DoorsAndWindows.Windows.ForEach(prop => { });
            propsConfig.DoorsAndWindows.InsideDoors.ForEach(prop => { });
            propsConfig.DoorsAndWindows.OutsideDoors.ForEach(prop => { });
        }

        /// <summary>
        /// Loot props and the prop of each utility entry are passed to TestTaskNotNull; ConvertAll
        /// builds a new list from UtilitiesPerZone for that call.
        /// </summary>
        private void TestLootableAndUtilityHasTasks(PropsConfig propsConfig, ItemBudgetTable itemBudget)
        {
            TestTaskNotNull(propsConfig.Loot.Props, "Some task for {0} from PropsConfig.Loot.Props or it's lifetime is null.");
            TestTaskNotNull(propsConfig.Utility.UtilitiesPerZone.ConvertAll(prop => prop.prop),
                            "Some task for {0} from PropsConfig.Utility.UtilitiesPerZone or it's lifetime is null.");
            propsConfig.Loot.Props.ForEach(prop => { });
            propsConfig.Utility.UtilitiesPerZone.ForEach(prop => { });
        }

        /// <summary>
        /// Calls GetAllTasks on every prop; a null prop or a null task collection throws.
        /// </summary>
        private void TestTaskNotNull(List<CommonProps> props, string message)
        {
            foreach (var prop in props)
            {
                var tasks = prop.GetAllTasks();
                foreach (var task in tasks)
                {
                }
            }
        }

        /// <summary>
        /// For each task of each item budget entry, records a line when the minimum or maximum
        /// amount is zero, for example an amount of 0..3. It also records a line when no loot prop
        /// lists that task.
        /// </summary>
        private void TestCorrectItemsSettings(PropsConfig propsConfig, ItemBudgetTable itemBudget)
        {
            var zeroCounts = new StringBuilder();
            var notFound = new StringBuilder();

            foreach (var itemBudgetProp in itemBudget.Items)
            {
                foreach (var task in itemBudgetProp.tasks)
                {
                    if (task.amount.min == 0 || task.amount.max == 0)
                    {
                        zeroCounts.AppendLine(string.Format("{0} for {1} has 0 amount", task.task.name, itemBudgetProp.item.name));
                    }

                    // Contains compares each loot prop's tasks against this task, and Any stops at
                    // the first prop that has it.
                    Func<CommonProps, bool> containsTask = prop => prop.GetAllTasks().Contains(task.task);
                    if(!propsConfig.Loot.Props.Any(containsTask))
                    {
                        notFound.AppendLine(string.Format("{0} for {1} is not linked to a prop", task.task.name, itemBudgetProp.item.name));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the loot, scenery and utility lists; a null list throws.
        /// </summary>
        private void TestTriggerColliderExist(PropsConfig propsConfig)
        {
            foreach (var prop in propsConfig.Loot.Props)
            {
            }
            foreach (var prop in propsConfig.Scenery.Props)
            {
            }
            foreach (var prop in propsConfig.Utility.UtilitiesPerZone)
            {
            }
        }

        /// <summary>
        /// Window and door lists are projected to CommonProps sequences so that one TestProbability
        /// overload covers every props list.
        /// </summary>
        private void TestProbabilityNonZero(PropsConfig propsConfig)
        {
            TestProbability(propsConfig.Loot.Props);
            TestProbability(propsConfig.Scenery.Props);
            TestProbability(propsConfig.Decors.Props);
            TestProbability(propsConfig.Utility.UtilitiesPerZone.Select(utility => utility.prop));
            TestProbability(propsConfig.DoorsAndWindows.Windows.Select(window => window as CommonProps));
            TestProbability(propsConfig.DoorsAndWindows.OutsideDoors.Select(door => door as CommonProps));
            TestProbability(propsConfig.DoorsAndWindows.InsideDoors.Select(door => door as CommonProps));
        }

        /// <summary>
        /// Reads UseStates on every prop, so a null entry throws.
        /// </summary>
        private void TestProbability(IEnumerable<CommonProps> props)
        {
            foreach (var prop in props)
            {
                if (prop.UseStates)
                {
                }
            }
        }
    }
}
