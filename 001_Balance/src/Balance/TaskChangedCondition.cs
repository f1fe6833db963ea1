/*
 * Builds a numeric condition over state changes of one task, fed by ProgressActions through
 * OnTaskChanged. Events for other tasks or other states are ignored. For the Completed state the
 * instance counts completions; for any other state the amount jumps straight to the required
 * amount once that state is reached.
 */
using FullInspector;
using UnityEngine;

namespace Balance
{
    public class TaskChangedCondition : IConditionGetter
    {
        [SerializeField]
        Task task;
        [SerializeField]
        TaskInstance.State state;
        [SerializeField]
        bool useComparator;
        [SerializeField]
        [InspectorShowIf("useComparator")]
        Comparator<int> comparator;
        [SerializeField]
        [InspectorShowIf("state", TaskInstance.State.Completed)]
        bool anyTaskInstance;
        [InspectorShowIf("ShowCount")]
        [SerializeField]
        int count = 1;

        /// <summary>
        /// Controls inspector visibility: count can only be edited for the Completed state when no
        /// comparator is used.
        /// </summary>
        bool ShowCount { get { return state == TaskInstance.State.Completed && !useComparator; } }

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            // With a comparator, the comparator's value becomes the required amount and the
            // comparator is passed to the base. Otherwise count is used and the comparator passed
            // is null.
            return new TaskChangedInternalConditionInstance(env, this, !useComparator ? count : comparator.value, !useComparator ? null : comparator);
        }

        private class TaskChangedInternalConditionInstance : NumericalConditionInstance, IProgressAction, ITaskChangedAction
        {
            [SerializeField]
            TaskChangedCondition condition;
            [SerializeField]
            int count;
            [SerializeField]
            bool anyTaskInstance;

            public TaskChangedInternalConditionInstance(IGameSessionEnvironment env, TaskChangedCondition condition, int count, Comparator<int> comparator)
                : base(env, comparator)
            {
                this.condition = condition;
                this.count = count;
                anyTaskInstance = condition.anyTaskInstance;
            }

            protected override int requiredAmount { get { return count; } }

            public void OnTaskChanged(TaskInstance task)
            {
                if (condition.task != task.task || condition.state != task.state)
                    return;

                if (condition.state == TaskInstance.State.Completed)
                {
                    // With anyTaskInstance, each completion event adds one, so with count 3 three
                    // events reach 3. Otherwise the amount is taken from the task's RepeatedCount;
                    // for example, RepeatedCount 2 sets it to 2.
                    if (anyTaskInstance)
                        currentAmount++;
                    else
                        currentAmount = task.RepeatedCount;
                }
                else
                {
                    // The filter above guarantees that the states match here, so any matching
                    // event sets the amount to requiredAmount.
                    currentAmount = condition.state == task.state ? requiredAmount : 0;
                }
            }
        }
    }
}
