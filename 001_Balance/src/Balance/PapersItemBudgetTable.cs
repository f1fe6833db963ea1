/*
 * Generates item budgets from a grid of entries laid out as parts by word columns. For each part
 * it picks one column at random, never reusing a column already taken. It then copies that entry's
 * item and tasks with a count rolled within its range. The table must hold exactly parts times
 * words entries, or it logs an error and returns an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balance
{
    public class PapersItemBudgetTable : ItemBudgetTable
    {
        public int partsCount;
        public int partwordCount;

        public override List<ItemBudget> GenerateItems(System.Random rnd, int personageCount)
        {
            List<ItemBudget> result = new List<ItemBudget>();
            if (Items.Length != partsCount * partwordCount)
            {
                LogModule<LogModuleConfigs.Global>.e("PaperItemBudgetTable : not enough elements, must be {0}", partsCount * partwordCount);
                return result;
            }
            
            int[] indexes = new int[partsCount];
            for (int i = 0; i < partsCount; i++)
            {
                int index = -1;
                // Rerolls until the column is unused by earlier parts. This requires at least as
                // many word columns as parts; otherwise no unused column remains.
                do
                {
                    index = rnd.Next(partwordCount);
                    for (int j = 0; j < i; j++)
                    {
                        if (indexes[j] == index)
                        {
                            index = -1;
                            break;
                        }
                    }
                }
                while (index == -1);

                indexes[i] = index;

                // Entries are read row by row: with 4 words per part, part 2 with column 1 reads
                // entry 9.
                ItemBudget paperItemBudget = Items[i * partwordCount + index];
                ItemBudget item = new ItemBudget();
                item.item = paperItemBudget.item;
                // The rolled value is rounded up, so 2.3 becomes a count of 3.
                item.count = Mathf.CeilToInt(rnd.Range(paperItemBudget.range.min, paperItemBudget.range.max));
                item.tasks = paperItemBudget.tasks;
                result.Add(item);
            }
            return result;
        }
    }
}
