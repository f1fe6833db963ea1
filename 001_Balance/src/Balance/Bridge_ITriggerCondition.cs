/*
 * Lets an ITriggerCondition, which tests one character, serve as a session condition. Create
 * copies the selector and the character test into an instance. Each IsMet read selects from the
 * squad's heroes, keeps only the first match and runs the test on it.
 */
using System.Linq;

namespace Balance
{
    /// <summary>
    /// Allow to use ITriggerCondition as condition part
    /// </summary>
    public class Bridge_ITriggerCondition : IConditionGetter
    {
        public ICharacterSelector selector;
        public ITriggerCondition condition;
        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new Bridge_ITriggerConditionInstance(env, selector, condition);
        }

        private class Bridge_ITriggerConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            [UnityEngine.SerializeField]
            private ICharacterSelector selector;

            [UnityEngine.SerializeField]
            private ITriggerCondition condition;

            public Bridge_ITriggerConditionInstance(IGameSessionEnvironment env, ICharacterSelector selector, ITriggerCondition condition) : base(env)
            {
                this.selector = selector;
                this.condition = condition;
            }

            public override bool IsMet
            {
                get
                {
                    // Only the first selected hero is tested, so a later hero that would pass is
                    // ignored, and an empty selection makes the condition unmet.
                    var character = selector.GetCharacters(env.squad.Heroes).FirstOrDefault();
                    if (character == null)
                    {
                        return false;
                    }
                    return condition.CanTrigger(character);
                }
            }

        }
    }
}
