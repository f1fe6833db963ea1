/*
 * Builds a condition that is met while the in-game time elapsed since an offset is past a lower
 * bound and, optionally, before an upper bound. Create produces an instance that reads
 * env.InGameTime on every IsMet read, and ProgressActions re-checks it on each time update.
 */
using System;
using UnityEngine;
using FullInspector;

namespace Balance
{
    public class GameTimeIntervalCondition : IConditionGetter
    {
        [SerializeField]
        TimeSpan after;
        [SerializeField]
        bool useBeforeTime;
        [SerializeField]
        [InspectorShowIf("useBeforeTime")]
        TimeSpan before;
        [SerializeField]
        bool startFromCurrentTime;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new TimeIntervalConditionInstance(env, this);
        }

        private class TimeIntervalConditionInstance : ConditionInstance, IProgressAction, IUpdateTimeAction
        {
            [SerializeField]
            GameTimeIntervalCondition condition;
            [SerializeField]
            TimeSpan timeOffset;

            public TimeIntervalConditionInstance(IGameSessionEnvironment env, GameTimeIntervalCondition condition)
                : base(env)
            {
                this.condition = condition;
                // Without startFromCurrentTime the offset stays TimeSpan.Zero, so the interval is
                // measured from in-game time zero.
                if (condition.startFromCurrentTime)
                    timeOffset = env.InGameTime;
            }

            public override bool IsMet
            {
                get
                {
                    // Both bounds are strict: with offset 1h, after 2h and before 5h, it is met
                    // only while InGameTime is strictly between 3h and 6h.
                    return env.InGameTime - timeOffset > condition.after && (!condition.useBeforeTime || env.InGameTime - timeOffset < condition.before);
                }
            }
        }
    }
}
