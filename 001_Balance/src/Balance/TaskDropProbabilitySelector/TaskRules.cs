/*
 * Turns task generation rules into a drop selector. It passes only when every rule accepts the
 * holder, and it ignores the candidate and the dropped list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balance.TaskDropProbabilitySelector
{
    public class TaskRules : ITaskDropProbabilitySelector {
        [SerializeField]
        private TaskGeneration.ITaskGenerationRule[] rules;

        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            foreach (var rule in rules) {
                if (!rule.IsMet(context))
                    return false;
            }
            return true;
        }
    }
}
