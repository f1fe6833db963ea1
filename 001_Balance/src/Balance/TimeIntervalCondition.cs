/*
 * Builds a condition that is met while the session time elapsed since an offset, in seconds from
 * env.TimeSinceStartInSec, is past a lower bound and, optionally, before an upper bound. The
 * instance class is public and also exposes the remaining and elapsed time to callers.
 */
using System;
using UnityEngine;
using FullInspector;

namespace Balance
{
    public class TimeIntervalCondition : IConditionGetter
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

        public class TimeIntervalConditionInstance : ConditionInstance, IProgressAction, IUpdateTimeAction
        {
            [SerializeField]
            TimeIntervalCondition condition;
            [SerializeField]
            double timeOffset;

            public TimeIntervalConditionInstance(IGameSessionEnvironment env, TimeIntervalCondition condition)
                : base(env)
            {
                this.condition = condition;
                // Without startFromCurrentTime the offset stays 0, so time is measured from the
                // start of the session.
                if (condition.startFromCurrentTime)
                    timeOffset = env.TimeSinceStartInSec;
            }

            public override bool IsMet
            {
                get
                {
                    // Both bounds are strict comparisons against the TimeSpans' TotalSeconds.
                    return env.TimeSinceStartInSec - timeOffset > condition.after.TotalSeconds && (!condition.useBeforeTime || env.TimeSinceStartInSec - timeOffset < condition.before.TotalSeconds);
                }
            }

            public TimeSpan GetRemainingTime()
            {
                // Example: after 60 s, offset 100 and a current time of 130 give 30 s elapsed and
                // 30 s remaining. Once the lower bound has passed, the result becomes negative.
                return TimeSpan.FromSeconds(condition.after.TotalSeconds - (env.TimeSinceStartInSec - timeOffset));
            }

            public TimeSpan GetElapsedTime()
            {
                return TimeSpan.FromSeconds(env.TimeSinceStartInSec - timeOffset);
            }
        }
    }
}
