/*
 * Builds a numeric condition whose required amount is a configured room count. The instance is
 * registered for game-data changes. Each OnUpdateState call from ProgressActions sets
 * currentAmount to the number of env.world.AvailableRooms.
 */
using FullInspector;
using System;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class RoomOpenedCondition : IConditionGetter
    {
        [SerializeField]
        int count;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new RoomOpenedInternalConditionInstance(env, this);
        }

        private class RoomOpenedInternalConditionInstance : NumericalConditionInstance, IProgressAction, IGameDataChangedAction
        {
            [SerializeField]
            int count;

            public RoomOpenedInternalConditionInstance(IGameSessionEnvironment env, RoomOpenedCondition condition)
                : base(env, null)
            {
                count = condition.count;
            }

            public override void OnUpdateState()
            {
                // Recounted from scratch on each call rather than accumulated, so the amount
                // follows decreases as well as increases.
                currentAmount = env.world.AvailableRooms.Count();
            }

            protected override int requiredAmount { get { return count; } }
        }
    }
}
