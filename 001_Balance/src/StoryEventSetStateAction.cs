/*
 * Runs one task action on props that a selector picks from all props in the world. Holders that
 * are not props are dropped, and nothing happens if none remain. Otherwise the base Apply runs
 * first, and the action then goes to one random prop or to each prop in list order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;

public class StoryEventSetStateAction : IStoryEventAction
{
    [SerializeField]
    private ITaskHolderSelector selector;
    [SerializeField]
    private ITaskAction action;
    [SerializeField, Tooltip("Применить ко всей подходящей мебели или к одной.")]
    private bool onlyProp;

    public override void Apply(IGameSessionEnvironment env)
    {
        List<PropsEntity> props = selector.GetTaskHolders(env.world.AllPropsAsHolders).Where(holder => holder is PropsEntity).
            Select(holder => holder as PropsEntity).ToList();

        if (props.Count == 0)
        {
            return;
        }

        base.Apply(env);

        if (onlyProp)
        {
            action.Action(props.RandomChoice());
            return;
        }

        for (int i = 0; i < props.Count; i++)
        {
            action.Action(props[i]);
        }
    }
}
