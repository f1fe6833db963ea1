/*
 * Limits the whole drop history: any candidate passes only while fewer than maxCount tasks of any
 * kind have dropped. With maxCount 0, nothing passes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Balance.TaskDropProbabilitySelector
{
    public class TotalTaskInDrop : ITaskDropProbabilitySelector {
        [SerializeField]
        private int maxCount;

        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            return dropped.Count < maxCount;
        }
    }
}
