/*
 * Combines several condition getters into one condition whose result is the Any or All of its
 * children. Create builds every child instance up front. ProgressActions flattens the instance
 * through its public conditions list and registers the children without processing, so their own
 * events still update them but only the parent raises the met event.
 */
using FullInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class MultiCondition : IConditionGetter
    {
        [SerializeField]
        MultiConditionLogic logic;
        [SerializeField]
        IConditionGetter[] conditions;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new MultiConditionInstance(env, this);
        }

        public class MultiConditionInstance : ConditionInstance, IProgressAction, IUpdateTimeAction
        {
            [SerializeField]
            MultiConditionLogic logic;

            public List<ConditionInstance> conditions = new List<ConditionInstance>();


            public MultiConditionInstance(IGameSessionEnvironment env, MultiCondition mc)
                : base(env)
            {
                this.logic = mc.logic;
                foreach (var c in mc.conditions)
                {
                   conditions.Add(c.Create(env));
                }
            }

            /// <summary>
            /// Passes the parent's environment to each child again, so the children evaluate
            /// against the same environment as the parent.
            /// </summary>
            protected override void LoadState()
            {
                foreach (var condition in conditions)
                    condition.SetEnv(env);
            }

            public override bool IsMet
            {
                get
                {
                    // With no children, Any yields false and All yields true; an unrecognised
                    // logic value yields false.
                    switch (logic)
                    {
                        case MultiConditionLogic.Any:
                            return conditions.Any(c => c.IsMet);
                        case MultiConditionLogic.All:
                            return conditions.All(c => c.IsMet);
                        default:
                            return false;
                    }
                }
            }
        }
    }
}
