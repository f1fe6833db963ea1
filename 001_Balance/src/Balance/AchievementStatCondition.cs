/*
 * Builds a condition comparing one player stat with a threshold. Create copies the comparator and
 * stat tag into an instance whose IsMet asks the SDK singleton for the current stat value on every
 * read.
 */
using System;
using UnityEngine;

namespace Balance
{
    public class AchievementStatCondition : IConditionGetter
    {
        public Comparator<int> comparator;
        public PlayerStatTag stat;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new StatConditionInstance(env, comparator, stat);
        }

        [Serializable]
        private class StatConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            Comparator<int> comparator;

            [SerializeField]
            PlayerStatTag stat;

            public StatConditionInstance(IGameSessionEnvironment env, Comparator<int> comparator, PlayerStatTag stat) : base(env)
            {
                this.comparator = comparator;
                this.stat = stat;
            }

            public override bool IsMet
            {
                get
                {
                    var sdk = SDK.Instance;
                    // The stat is the left operand: with Greater and a threshold of 10, a stat of
                    // 12 passes.
                    return comparator.IsMet(sdk.GetStat(stat));
                }
            }
        }
    }
}
