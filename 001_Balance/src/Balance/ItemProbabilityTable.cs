/*
 * Caches one budget generator per probability table in a static dictionary, so all GetBudget calls
 * on a table share one generator until ResetBudgets clears every entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balance
{
    public class ItemProbabilityTable : ProbabilityTable<ItemInstance>
    {
        private static Dictionary<ItemProbabilityTable, BudgetObjectGenerator<ItemInstance>> budgets =
            new Dictionary<ItemProbabilityTable, BudgetObjectGenerator<ItemInstance>>();

        public static void ResetBudgets()
        {
            budgets.Clear();
        }

        /// <summary>
        /// rand is used only when this table has no generator yet; later calls return the cached
        /// one and ignore it.
        /// </summary>
        public BudgetObjectGenerator<ItemInstance> GetBudget(System.Random rand = null)
        {
            BudgetObjectGenerator<ItemInstance> budget;
            if (!budgets.TryGetValue(this, out budget))
            {
                budget = new BudgetObjectGenerator<ItemInstance>(this, rand);
                budgets.Add(this, budget);
            }

            return budget;
        }
    }
}
