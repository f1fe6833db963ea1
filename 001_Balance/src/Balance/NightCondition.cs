/*
 * Builds a condition bounded by in-game day counts that can only become met after a day change has
 * been seen. When ProgressActions handles a day change it calls OnUpdateState on this instance,
 * which sets activated. IsMet then checks the optional lower and upper day bounds against
 * env.InGameTime.TotalDays.
 */
using FullInspector;
using UnityEngine;

namespace Balance
{
    public class NightCondition : IConditionGetter
    {
        [SerializeField]
        bool afterNight;
        [SerializeField]
        [InspectorShowIf("afterNight")]
        int nightCountAfter;
        [SerializeField]
        bool beforeNight;
        [SerializeField]
        [InspectorShowIf("beforeNight")]
        int nightCountBefore;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new NightConditionInternalConditionInstance(env, this);
        }

        private class NightConditionInternalConditionInstance : ConditionInstance, IProgressAction, IDayChangedAction
        {
            [SerializeField]
            bool afterNight;
            [SerializeField]
            int nightCountAfter;
            [SerializeField]
            bool beforeNight;
            [SerializeField]
            int nightCountBefore;
            /// <summary>
            /// Stays false until the first OnUpdateState call and is never set back to false.
            /// </summary>
            [SerializeField]
            bool activated;

            public NightConditionInternalConditionInstance(IGameSessionEnvironment env, NightCondition condition)
                : base(env)
            {
                this.afterNight = condition.afterNight;
                this.nightCountAfter = condition.nightCountAfter;
                this.beforeNight = condition.beforeNight;
                this.nightCountBefore = condition.nightCountBefore;
            }

            public override void OnUpdateState()
            {
                activated = true;
            }

            public override bool IsMet
            {
                get
                {
                    if (afterNight)
                    {
                        var gameTime = env.InGameTime;
                        // TotalDays is fractional: with nightCountAfter 2, a time of 1.5 days
                        // fails and 2.0 days passes. The before check likewise allows exactly
                        // nightCountBefore days.
                        if (gameTime.TotalDays < nightCountAfter)
                            return false;
                    }

                    if (beforeNight)
                    {
                        if (env.InGameTime.TotalDays > nightCountBefore)
                            return false;
                    }

                    // Even within the bounds, the result stays false until a day change sets
                    // activated, so a freshly created instance is never met.
                    return activated;
                }
            }
        }
    }
}
