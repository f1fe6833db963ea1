/*
 * Instantiates the configured prefab while fewer than maxCount tracked objects carry it as their
 * prefab reference, applying the base anomaly change only then.
 */
using System.Linq;
using UnityEngine;

public class StoryEventInstantiateObjectAction : IStoryEventAction
{
    [SerializeField]
    private Balance.AssetRef<ObjectWithPrefabRef> obj;
    [SerializeField]
    private int maxCount = 1;

    public override void Apply(IGameSessionEnvironment env)
    {
        // Unity's bool conversion is false for destroyed objects, so they are dropped and no
        // longer count.
        ObjectWithPrefabRef.ObjectWithPrefabs.RemoveAll(x => !x);

        if (ObjectWithPrefabRef.ObjectWithPrefabs.Count(x => x.PrefabRef == obj.asset) < maxCount)
        {
            var item = GameObject.Instantiate(obj.asset);
            // Tags the instance with its source prefab so later counts can match it.
            item.PrefabRef = obj.asset;
            base.Apply(env);
        }
    }
}
