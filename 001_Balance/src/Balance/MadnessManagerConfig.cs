using System;
using System.Collections.Generic;
using System.Linq;

using FullInspector;

using UnityEngine;

namespace Balance {
    /// <summary>
    /// Конфигурация менеджера безумий
    /// </summary>
    public class MadnessManagerConfig : BalanceObject<MadnessManagerConfig> {
        public class MadnessProbabilityMultiplicator {
            /// <summary>
            /// Наложенное безумие
            /// </summary>
            public Madness madness;

            /// <summary>
            /// Множитель вероятности применения (когда наложено выбранное безумие)
            /// </summary>
            public float multiplicator;
        }

        public class MadnessConfig {
            /// <summary>
            /// Безумие
            /// </summary>
            public Madness madness;

            /// <summary>
            /// Вероятность выбора безумия
            /// </summary>
            public float probability;

            /// <summary>
            /// Рестрикты
            /// </summary>
            public IMadnessRestriction[] restrictions;

            /// <summary>
            /// На сколько уменьшается вероятность выпадения с каждым следующим применением
            /// </summary>
            public float appliedTimesProbabilityDecrease = 0.5f;

            /// <summary>
            /// Множители вероятности
            /// </summary>
            public MadnessProbabilityMultiplicator[] multiplicators;

            /// <summary>
            /// Base probability times each multiplier whose madness the character has, times
            /// decrease^appliedTimes. Example: 0.4 with one active x2 multiplier, applied twice at
            /// 0.5 gives 0.4*2*0.25 = 0.2.
            /// </summary>
            public float GetProbability(CharacterEntity context) {
                var nowProbability = this.probability;
                // Throws if multiplicators is null; an empty array leaves the base probability.
                var currentlyActiveMultipliers = multiplicators.Where(m => (context.HasEffect(m.madness)));
                foreach (var mult in currentlyActiveMultipliers) {
                    nowProbability *= mult.multiplicator;
                }

                //уменьшение шанса выпадения с каждым следующим применением
                var appliedTimes = context.EffectAppliedTimes.GetOrDefault(madness, 0);
                // A decrease of 1 disables the falloff; 0 blocks any repeat once applied.
                nowProbability *= Mathf.Pow(appliedTimesProbabilityDecrease, appliedTimes);

                return nowProbability;
            }

            /// <summary>
            /// Можно ли наложить безумие
            /// </summary>
            public bool CanApply(CharacterEntity context, Madness madness) {
                // All() over an empty array is true, so a config without restrictions can always
                // apply.
                return restrictions.All(r => r.CanApply(context, madness));
            }
        }

        /// <summary>
        /// Допустимые безумии
        /// </summary>
        [SerializeField]
        MadnessConfig[] madnesses;

        /// <summary>
        /// Безумии, которые доступны после первого безумия в рамках одной ловушки
        /// </summary>
        [SerializeField]
        MadnessConfig[] madnessesSecond;

        /// <summary>
        /// Безумии, которые доступны после второго безумия в рамках одной ловушки
        /// </summary>
        [SerializeField]
        MadnessConfig[] madnessesThird;

        public IEnumerable<MadnessConfig> AllMadnesses {
            get {
                // Null tiers are treated as empty so the fallback pool still works when only some
                // tiers are set.
                return (madnesses ?? new MadnessConfig[0]).Concat(madnessesSecond ?? new MadnessConfig[0])
                    .Concat(madnessesThird ?? new MadnessConfig[0]);
            }
        }

        /// <summary>
        /// Tier is chosen by how many madnesses the character already has; 3 or more returns null.
        /// </summary>
        MadnessConfig[] MadListForCount(int madCount) {
            switch (madCount) {
                case 0: {
                    return this.madnesses ?? new MadnessConfig[0];
                }
                case 1: {
                    return this.madnessesSecond ?? new MadnessConfig[0];
                }
                case 2: {
                    return this.madnessesThird ?? new MadnessConfig[0];
                }
                default: {
                    return null;
                }
            }
        }

        public MadnessConfig ChooseMadness(IEnumerable<MadnessConfig> madList, CharacterEntity context) {
            // Madnesses the character already has are excluded before weighting, so the same
            // madness is never picked twice.
            IEnumerable<MadnessConfig> restrictedMadList = madList.Where((m) => !context.HasEffect(m.madness) && m.CanApply(context, m.madness));
            // Weighted pick using the character's own random source; returns null when nothing is
            // left after filtering.
            return restrictedMadList.RandomChoiceProbability(context.random, m => m.GetProbability(context));
        }

        public Madness ChooseRandomMadness(CharacterEntity context) {
            int curMadnessCount = context.Effects.Where(e => e.effect is Madness).Count();
            // Character-level cap checked first; a count past the last tier uses an empty list
            // below, so only the full pool is tried.
            if (curMadnessCount >= context.Description.MaxMadnessCount) {
                return null;
            }

            MadnessConfig[] madLevelList = MadListForCount(curMadnessCount) ?? new MadnessConfig[0];
            MadnessConfig mad = ChooseMadness(madLevelList, context);
            if (mad == null) {
                // Fallback to every tier when the current tier yields nothing; logged as an error
                // because it signals a gap in the balance data.
                mad = ChooseMadness(this.AllMadnesses, context);
                LogModule<LogModuleConfigs.Global>.e("No suitable madnesses found. Current madCount = {0}, used random madness {1}", curMadnessCount, mad == null ? "null" : mad.madness.name);
            }
            // Still null if even the full pool has no applicable madness.
            return mad?.madness;
        }
    }
}
