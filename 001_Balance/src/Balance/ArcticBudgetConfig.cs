/*
 * Balance asset for a building budget: the props and item tables to draw from, weighted target
 * configs, and the rules for locking loot.
 */
using UnityEngine;
using FullInspector;
using Balance;

namespace Balance
{
    public class ArcticBudgetConfig : BalanceObject<ArcticBudgetConfig>
    {
        public PropsConfig AllProps { get; set; }

        public ItemBudgetTable ItemBudget { get; set; }

        public TargetProbability[] TargetBudgets { get; private set; }

        public LockedLootConfig LootLockedConfig { get; private set; }

        /// <summary>
        /// Weighted entry that pairs a target config with its probability through IProbability.
        /// </summary>
        public class TargetProbability : IProbability
        {
            private float probability;
            public ArcticTargetConfig budget;

            [SerializeField]
            public float Probability
            {
                get
                {
                    return probability;
                }
                set
                {
                    this.probability = value;
                }
            }
        }

        /// <summary>
        /// Chance from 0 to 1 that loot is locked, with the props that may be locked and the states
        /// a locked prop may take.
        /// </summary>
        public class LockedLootConfig
        {
            [InspectorRange(0f, 1f)]
            public float Probability { get; private set; }

            public CommonProps[] PossibleLockedProps { get; private set; }
            public CommonProps.State[] LockedStates { get; private set; }
        }
    }
}
