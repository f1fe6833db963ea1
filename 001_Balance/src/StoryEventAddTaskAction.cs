/*
 * Adds a new instance of the task to each selected task holder. With replaceCurrentTask set, it
 * clears the holder's tasks first. An empty selection returns before the base anomaly change.
 */
using System.Linq;
using UnityEngine;

public class StoryEventAddTaskAction : IStoryEventAction
{
    [SerializeField]
    private ITaskHolderSelector selector;
    [SerializeField]
    private Balance.Task task;
    [SerializeField]
    private bool replaceCurrentTask;

    public override void Apply(IGameSessionEnvironment env)
    {
        var taskHolders = selector.GetTaskHolders(env.world.AllPropsAsHolders);
        if (taskHolders.Count() == 0)
            return;
        base.Apply(env);

        foreach (var taskHolder in taskHolders)
        {
            if (replaceCurrentTask)
            {
                // Clearing happens per holder, right before the add, so each holder ends with only
                // the new task.
                taskHolder.Tasks.Clear();
            }
            taskHolder.Tasks.Add(new TaskInstance(task, taskHolder));
        }
    }
}
