/*
 * Accepts a candidate's task only if the dropped list contains no copy of it yet.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balance.TaskDropProbabilitySelector
{
    public class UniqueTask : ITaskDropProbabilitySelector {
        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            return dropped.FindAll(x => x == p.obj).Count == 0;
        }
    }
}
