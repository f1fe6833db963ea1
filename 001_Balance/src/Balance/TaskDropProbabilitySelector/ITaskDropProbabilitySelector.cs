/*
 * Decides whether a task entry of a probability table may drop for a holder, given the tasks
 * already dropped.
 */
using System.Collections.Generic;

namespace Balance
{
    public interface ITaskDropProbabilitySelector
    {
        bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped);
    }
}
