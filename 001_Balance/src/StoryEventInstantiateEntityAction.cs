/*
 * Clones the configured entity into the world's custom entities while fewer than maxCount of this
 * action's clones are still there. Removed clones free a slot; for example, with maxCount 2 and
 * one of two clones gone, another is made. The base anomaly change runs only when a clone is made.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoryEventInstantiateEntityAction : IStoryEventAction
{
    [SerializeField]
    private ICustomEntity entity;
    [SerializeField]
    private int maxCount = 1;

    private readonly List<ICustomEntity> clones = new List<ICustomEntity>();

    public override void Apply(IGameSessionEnvironment env)
    {
        // Counts the clones made by this action that are still in the world.
        if (env.world.CustomEntities.FindAll(x => clones.Contains(x)).Count < maxCount)
        {
            ICustomEntity entityClone = entity.Clone();
            env.world.CustomEntities.Add(entityClone);
            clones.Add(entityClone);
            entityClone.CreatInstance();
            base.Apply(env);
        }
    }
}
