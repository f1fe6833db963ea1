/*
 * Story event action that gives each task holder the selector picks from all world props to one
 * task action, one holder at a time.
 */
using UnityEngine;

public class Bridge_StoryEventAction_TaskAction : IStoryEventAction
{
    [FullInspector.InspectorComment("This action will be applied for each item selected by selector")]
    public Balance.ITaskAction action;
    public ITaskHolderSelector selector;

    public override void Apply(IGameSessionEnvironment env)
    {
        var taskHolders = selector.GetTaskHolders(env.world.AllPropsAsHolders);
        taskHolders.ForEach(h => action.Action(h));
    }
}
