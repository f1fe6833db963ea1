using System.Linq;
using UnityEngine;

public class StoryEventInstantiateEntityAction : IStoryEventAction
{
    [SerializeField]
    private ICustomEntity entity;
    [SerializeField]
    private int maxCount = 1;

    public override void Apply(IGameSessionEnvironment env)
    {
        // Counts matches with ==, so for reference types only the original reference counts, not
        // its clones.
        if (env.world.CustomEntities.FindAll(x => x == entity).Count < maxCount)
        {
            ICustomEntity entityClone = entity.Clone();
            env.world.CustomEntities.Add(entityClone);
            entityClone.CreatInstance();
            base.Apply(env);
        }
    }
}
