/*
 * Limits repeats of the candidate's own task. It passes while the dropped list holds fewer than
 * maxCount copies of it, so with maxCount 2 it passes with one copy dropped.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Balance.TaskDropProbabilitySelector
{
    public class CountTaskFromProbability : ITaskDropProbabilitySelector {
        [SerializeField]
        private int maxCount;

        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            return dropped.FindAll(x => x == p.obj).Count < maxCount;
        }
    }
}
