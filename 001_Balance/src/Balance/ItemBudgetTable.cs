/*
 * Holds per-item budgets given as per-day ranges and turns them into concrete item counts for a
 * game lasting daysInGame days.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FullInspector;

namespace Balance
{
    public class ItemBudgetTable : BalanceObject<ItemBudgetTable>
    {
        [SerializeField] private ItemBudget[] items;
		[SerializeField] private float daysInGame;

		public ItemBudget[] Items { get { return items; } }

		/// <summary>
		/// Builds one new ItemBudget for each configured entry, in the same order, and leaves the
		/// configured entries unchanged.
		/// </summary>
		public virtual List<ItemBudgetTable.ItemBudget> GenerateItems(System.Random rnd, int personageCount)
		{
			var list = new List<ItemBudget>();
			foreach (var budgetPerItem in items)
			{
			    var item = new ItemBudget();
			    item.item = budgetPerItem.item;
                // Rounds up the random per-day rate times the days; a draw of 0.6 over 10 days
                // gives 6, and 0.61 gives 7.
                item.count = (int)Mathf.Ceil(rnd.Range(budgetPerItem.range.min, budgetPerItem.range.max) * daysInGame);
                // The generated entry refers to the same tasks array as the configured one.
                item.tasks = budgetPerItem.tasks;
                list.Add(item);
		    }

            return list;
		}

		public class ItemBudget
		{
            public Item item;
			[HideInInspector]
			public bool isQuest;

			public Range<float> range;

			/// <summary>
			/// Filled in by GenerateItems rather than configured.
			/// </summary>
			[HideInInspector]
			public int count;

            public TaskProbability[] tasks;

			public class TaskProbability
		    {
		        public Task task;
		        public Range<int> amount;
		    }
		}
	}
}
