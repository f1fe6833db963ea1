/*
 * Gives item entries in a probability table an amount. Randomize draws an amount bounded by the
 * entry's maximum and by what remains, and Specify sets the maximum outright. The selector accepts
 * an entry only when its probability exceeds a configured threshold.
 */
using System;
using FullInspector;
using UnityEngine;

namespace Balance
{
    public class ItemProbability : ObjectProbability<ItemInstance>
    {
        [SerializeField]
        public int maxAmount = 1;

        public override int MaxAmount { get { return maxAmount; } }

        public override int Randomize(System.Random rand, int remainAmount)
        {
            int amount = 0;
            if (remainAmount > 0)
            {
                // System.Random.Next excludes its upper bound, so one is added to include
                // the clamped cap; a cap of 1 or less yields 1.
                amount = rand.Next(1, Mathf.Clamp(maxAmount, 1, remainAmount) + 1);
            }
            // The drawn amount is written into the wrapped item instance as well as returned. It
            // is zero when nothing remains.
            obj.Amount = amount;
            return amount;
        }

        public override int Specify()
        {
            obj.Amount = maxAmount;
            return maxAmount;
        }
    }

    public class ItemProbabilitySelector : ProbabilitySelector<ItemInstance>
    {
        [SerializeField]
        private int probability = 0;

        public override bool ShouldSelect(ObjectProbability<ItemInstance> probability)
        {
            // The test is strict, so an entry whose probability equals the threshold is not
            // selected.
            return probability.GetProbability() > this.probability;
        }
    }
}
