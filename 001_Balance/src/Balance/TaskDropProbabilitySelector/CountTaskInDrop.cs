/*
 * Counts one fixed configured task in the dropped list, not the candidate. Any candidate passes
 * only while that task's count stays below maxCount.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Balance.TaskDropProbabilitySelector
{
    public class CountTaskInDrop : ITaskDropProbabilitySelector {
        [SerializeField]
        private int maxCount;

        [SerializeField]
        private Task task;

        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            return dropped.FindAll(x => x == task).Count < maxCount;
        }
    }
}
