/*
 * Builds a condition on whether the selected props are in a named state, or not in it when
 * notEqual is set. The instance gets its props through the selector from
 * env.world.AllPropsAsHolders and casts each holder to PropsEntity. IsMet scans the props on every
 * read, and ProgressActions re-checks it on each time update.
 */
using FullInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class PropInStateCondition : IConditionGetter
    {
        [SerializeField]
        ITaskHolderSelector propSelector;
        [SerializeField]
        string state;
        [SerializeField]
        bool notEqual = false;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new PropInStateInstance(env, propSelector, state, notEqual);
        }

        private class PropInStateInstance : ConditionInstance, IProgressAction, IUpdateTimeAction
        {
            /// <summary>
            /// Not marked for serialization, so LoadState rebuilds this query from the serialized
            /// selector. The Select is deferred, so the casts run again on each enumeration.
            /// </summary>
            private IEnumerable<PropsEntity> props;

            [SerializeField]
            string state;
            [SerializeField]
            bool notEqual;
            [SerializeField]
            ITaskHolderSelector selector;

            public PropInStateInstance(IGameSessionEnvironment env, ITaskHolderSelector propSelector, string state, bool notEqual)
                : base(env)
            {
                this.state = state;
                this.notEqual = notEqual;
                selector = propSelector;
                props = propSelector.GetTaskHolders(env.world.AllPropsAsHolders).Select(holder => (PropsEntity)holder);
            }

            protected override void LoadState()
            {
                props = selector.GetTaskHolders(env.world.AllPropsAsHolders).Select(holder => (PropsEntity)holder);
            }

            public override bool IsMet
            {
                get
                {
                    foreach (var prop in props)
                    {
                        // Props without an instance, and props that are not a StatePropEntity, are
                        // skipped and cannot affect the result.
                        if (prop.Instance == null) continue;
                        var statePropEntity = prop as StatePropEntity;
                        if (statePropEntity == null) continue;

                        // The first prop found in the named state decides, and the condition is
                        // met unless notEqual is set. If no prop matches, including when none is
                        // selected, the result equals notEqual, so notEqual means that no selected
                        // prop is in that state.
                        if (statePropEntity.CurrentState.Name == state)
                        {
                            if (notEqual)
                                return false;

                            return true;
                        }
                    }

                    if (notEqual)
                        return true;

                    return false;
                }
            }
        }
    }
}
