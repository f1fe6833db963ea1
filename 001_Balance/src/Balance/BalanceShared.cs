/*
 * Weighted random selection of configured objects. A ProbabilityTable holds weighted entries,
 * optionally filtered by selectors, and hands them to an ObjectGenerator. The generator turns each
 * entry into a Range and lays the weights end to end as cumulative intervals. Each draw recomputes
 * those intervals, picks a random point within the total and returns the entry whose interval
 * contains it. ObjectGenerator limits draws through maxCount and can remove picked entries;
 * BudgetObjectGenerator instead spends each entry's MaxAmount budget and drops the entry once that
 * budget is used up.
 */
using System;
using System.Collections.Generic;
using Balance;
using FullInspector;
using UnityEngine;
using System.Linq;

namespace Balance
{
    /// <summary>
    /// One weighted entry. The amount hooks return 0 by default, so subclasses override Randomize,
    /// Specify and MaxAmount to give an entry a quantity or a budget.
    /// </summary>
    public abstract class ObjectProbability<T>
    {
        public T obj;
        
        /// <summary>
        /// Shown in the inspector only while UseDefaultProbability is true, so a subclass that
        /// supplies its own GetProbability can hide it by returning false.
        /// </summary>
        [SerializeField]
        [FullInspector.InspectorShowIf("UseDefaultProbability")]
        private int probability;

        protected virtual bool UseDefaultProbability
        {
            get { return true; }
        }

        public virtual int GetProbability()
        {
            return this.probability;
        }

        public virtual int Randomize(System.Random rand, int remainAmount)
        {
            return 0;
        }

        public virtual int Specify()
        {
            return 0;
        }

        public virtual int MaxAmount
        {
            get { return 0; }
        }
    }
    public abstract class ProbabilitySelector<T>
    {
        public abstract bool ShouldSelect(ObjectProbability<T> probability);
    }

    public abstract class ProbabilityTable<T> : Balance.BalanceObject<ProbabilityTable<T>>
    {
        public bool randomAmount = false;

        [SerializeField]
        private ProbabilitySelector<T>[] selectors;

        [SerializeField]
        private ObjectProbability<T>[] probabilities;

        /// <summary>
        /// Counts every configured entry, including those the selectors would filter out.
        /// </summary>
        public int TotalCount { get { return this.probabilities.Length; } }

        public virtual IEnumerable<ObjectProbability<T>> GetProbabilities()
        {
            // With selectors, an entry is kept if any selector accepts it. The filter is lazy, so
            // the selectors run when the generator enumerates the entries in Init. Without
            // selectors, every entry passes.
            if (this.selectors != null && this.selectors.Length > 0)
                return probabilities.Where(ip =>
                {
                    for (int i = 0; i < selectors.Length; i++)
                    {
                        if (selectors[i].ShouldSelect(ip))
                            return true;
                    }
                    return false;
                });
            return probabilities;
        }

        public virtual ObjectGenerator<T> CreateObjectGenerator(
            System.Random rand,
            bool withRepeat = false,
            int maxCount = 1)
        {
            return new ObjectGenerator<T>(this,
                                          maxCount: maxCount,
                                          withRepeat: withRepeat,
                                          rand: rand);
        }
    }

    public class BudgetObjectGenerator<T> : ObjectGenerator<T>
    {
        public BudgetObjectGenerator(
            ProbabilityTable<T> table,
            System.Random rand = null)
            : base(table, maxCount: 1, withRepeat: false, rand: rand)
        {}

        /// <summary>
        /// Ignores maxCount and withRepeat: an entry stays drawable until the amounts taken from it
        /// use up its MaxAmount. Because maxCount is never decremented here, the base GenerateItems
        /// keeps drawing until every entry is removed or the total weight is zero.
        /// </summary>
        public override T GenerateItem()
        {
            if (this.ranges.Count == 0)
            {
                LogModule<LogModuleConfigs.Global>.e("[BudgetObjectGenerator] Empty generation list");
                return default(T);
            }
            this.Recalculate();
            if (this.maxProbability <= 0)
            {
                LogModule<LogModuleConfigs.Global>.e("[BudgetObjectGenerator] Empty generation list");
                return default(T);
            }

            int value = rand.Next(maxProbability);
            var range = this.ranges.Find(r => (value >= r.begin) && value < r.begin + r.probability);
            var itemProb = range.obj;

            int count;
            if (this.tableProxy.RandomAmount)
            {
                count = itemProb.Randomize(rand, range.remainAmount);
            }
            else
            {
                count = itemProb.Specify();
            }

            // Example: with MaxAmount 5 and Specify returning 2, the budget goes 3, then 1, then
            // -1, so the entry is removed on its third pick. With the default MaxAmount and
            // Specify of 0, it is removed on its first pick.
            range.remainAmount = range.remainAmount - count;

            if (range.remainAmount <= 0)
            {
                count += range.remainAmount;
                this.ranges.Remove(range);
            }


            return itemProb.obj;
        }

        
    }

    public class ObjectGenerator<T>
    {
        /// <summary>
        /// One entry's slot on the cumulative weight line, covering begin up to begin plus
        /// probability, together with the budget left for BudgetObjectGenerator.
        /// </summary>
        protected class Range
        {
            public int begin;
            public int probability;
            public int remainAmount;
            public ObjectProbability<T> obj;
        }

        /// <summary>
        /// Lets a generator work from a raw list of entries as well as from a table; entries passed
        /// without a table get RandomAmount false.
        /// </summary>
        protected class ProbabilityTableProxy
        {
            public bool RandomAmount { get; set; }
            public IEnumerable<ObjectProbability<T>> Probabilities { get; private set; }
            public static ProbabilityTableProxy Create(
                IEnumerable<ObjectProbability<T>> probabilities,
                bool randomAmount = false)
            {
                var proxy = new ProbabilityTableProxy();
                proxy.RandomAmount = randomAmount;
                proxy.Probabilities = probabilities;
                return proxy;
            }
        }
        

        protected readonly List<Range> ranges;
        protected readonly ProbabilityTableProxy tableProxy;
        protected readonly System.Random rand;
        protected int maxProbability;

        /// <summary>
        /// Draws left. GenerateItem decrements it per item and returns default once it reaches 0.
        /// </summary>
        protected int maxCount;      //Обязательная генерация
        protected bool withRepeat;

        #region Construction

        /// <summary>
        /// Takes the table's selector-filtered entries and its randomAmount flag.
        /// </summary>
        public ObjectGenerator(
            ProbabilityTable<T> table,
            int maxCount = 1,
            bool withRepeat = false,
            System.Random rand = null)
            : this(ProbabilityTableProxy.Create(table.GetProbabilities(), table.randomAmount),
                   maxCount: maxCount, withRepeat: withRepeat, rand: rand)
        {}

        public ObjectGenerator(
            IEnumerable<ObjectProbability<T>> probabilities,
            int maxCount = 1,
            bool withRepeat = false,
            System.Random rand = null)
            : this(ProbabilityTableProxy.Create(probabilities),
                   maxCount: maxCount,
                   withRepeat: withRepeat,
                   rand: rand)
        { }

        private ObjectGenerator(
            ProbabilityTableProxy tableProxy,
            int maxCount,
            bool withRepeat = false,
            System.Random rand = null)
        {
            this.maxCount = maxCount;
            // A null rand gets an unseeded Random, so only a caller-supplied Random gives
            // repeatable draws.
            this.rand = rand ?? new System.Random();
            this.tableProxy = tableProxy;
            this.ranges = new List<Range>();
            this.withRepeat = withRepeat;

            // Init enumerates the entries once here, so later changes to the source collection do
            // not reach this generator.
            this.Init();
        }
        #endregion

        public List<T> GenerateItems()
        {
            var result = new List<T>();
            // Stops when draws run out, no entries remain, or all remaining weights are zero, so
            // zero-weight entries never produce items.
            while (this.maxCount > 0 && this.ranges.Count > 0)
            {
                this.Recalculate();
                if (this.maxProbability <= 0)
                    break;
                result.Add(GenerateItem());
            }

            return result;
        }

        public virtual T GenerateItem()
        {
            if (this.maxCount == 0 || this.ranges.Count == 0)
            {
                LogModule<LogModuleConfigs.Global>.e("[ObjectGenerator] Empty generation list");
                return default(T);
            }
            this.Recalculate();
            if (this.maxProbability <= 0)
            {
                LogModule<LogModuleConfigs.Global>.e("[ObjectGenerator] Empty generation list");
                return default(T);
            }

            // Example: weights 3, 0, 5 give intervals [0,3), [3,3) and [3,8) with a total of 8. A
            // value of 4 falls only in the third interval, and the empty zero-weight interval can
            // never match.
            int value = rand.Next(maxProbability);
            var range = this.ranges.Find(r => (value >= r.begin) && value < r.begin + r.probability);
            var itemProb = range.obj;

            // The amount returned by Randomize or Specify is discarded here; only the picked
            // object is returned.
            if (this.tableProxy.RandomAmount)
            {
                itemProb.Randomize(rand, range.remainAmount);
            }
            else
            {
                itemProb.Specify();
            }
            // Without repeat, each entry is returned at most once; with repeat, it stays in the
            // list and can be picked again.
            if (!this.withRepeat)
            {
                this.ranges.Remove(range);
            }
            this.maxCount--;

            return itemProb.obj;
        }

        private void Init()
        {
            foreach (var odr in this.tableProxy.Probabilities)
            {
                var range = new Range();
                range.obj = odr;
                // The budget starts at MaxAmount, which is 0 unless overridden; only
                // BudgetObjectGenerator spends it.
                range.remainAmount = odr.MaxAmount;
                
                this.ranges.Add(range);
            }

        }

        /// <summary>
        /// Rebuilds the intervals from scratch because removed ranges leave gaps and the virtual
        /// GetProbability may return a different weight between draws. Stale begin values would let
        /// the search miss an entry or pick the wrong one.
        /// </summary>
        protected void Recalculate()
        {
            maxProbability = 0;
            foreach (var r in this.ranges)
            {
                r.begin = maxProbability;
                r.probability = r.obj.GetProbability();
                maxProbability += r.probability;
            }
        }

        
    }
}
