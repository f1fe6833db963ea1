/*
 * Joins several drop selectors with a logical AND. A candidate passes only if every configured
 * selector accepts it, and checking stops at the first refusal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balance.TaskDropProbabilitySelector
{
    public class Complex : ITaskDropProbabilitySelector {
        [SerializeField]
        ITaskDropProbabilitySelector[] selectors;

        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            foreach (var item in selectors)
            {
                if (!item.IsMet(p, context, dropped))
                    return false;
            }
            return true;
        }
    }
}
