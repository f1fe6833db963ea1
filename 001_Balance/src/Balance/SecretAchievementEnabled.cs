/*
 * Builds a condition that mirrors the SecretAchievement flag of B.gameSettings. The instance keeps
 * no state of its own and reads the flag on every IsMet access. ProgressActions re-checks it on
 * each time update, so the condition is reported on the first update after the flag is true.
 */
using FullInspector;

namespace Balance
{
    public class SecretAchievementEnabled : IConditionGetter
    {
        public ICharacterSelector selector;
        public ITriggerCondition condition;
        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new SecretAchievementEnabledInstance(env);
        }

        private class SecretAchievementEnabledInstance : ConditionInstance, IProgressAction, IUpdateTimeAction
        {
            [UnityEngine.SerializeField]
            ICharacterSelector selector;
            [UnityEngine.SerializeField]
            ITriggerCondition condition;

            public SecretAchievementEnabledInstance(IGameSessionEnvironment env) : base(env) { }

            public override bool IsMet
            {
                get
                {
                    return B.gameSettings.SecretAchievement;
                }
            }
        }
    }
}
