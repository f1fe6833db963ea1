/*
 * Spawns a character at a selected position. With anyExceptExisting set, it picks a random
 * dictionary key that is not among the squad's known characters and, after init, applies the
 * modify action mapped to that key. Otherwise it uses the fixed description. The base anomaly
 * change runs before the position check, so it happens even when the spawn is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using UnityEngine;

public class StoryEventGhostAppears : IStoryEventAction
{
    [SerializeField]
    private bool anyExceptExisting;
    [FullInspector.InspectorShowIf("anyExceptExisting")]
    [SerializeField]
    private Dictionary<Balance.CharacterDescription, Balance.ICharacterModifyAction> descriptions;
    [SerializeField]
    [InspectorHideIf("anyExceptExisting")]
    private Balance.CharacterDescription description;
    [SerializeField]
    private IPositionSelector selector;

    public override void Apply(IGameSessionEnvironment env)
    {
        base.Apply(env);
        Log.i("Current zone anomaly value is {0}", R.game.world.CurrentZone.Anomaly.Value);
        Balance.CharacterDescription desc = null;

        if (anyExceptExisting)
        {
            var data = descriptions.Keys.Except(R.game.world.squad.KnownCharacters.Select(c => c.Description));
            desc = data.RandomChoice(R.game.random);
        }
        else
        {
            desc = description;
        }

        // Draws from env.world.Random, while the description choice above uses R.game.random.
        var position = selector.GetPosition(env.world.Random);
        // The zero vector counts as no position found, so a spawn exactly at the world origin is
        // skipped too.
        if (position == Vector3.zero)
        {
            Log.e("Impossible to find position for StoryEventGhostAppears by selector {0}! Event skipped.", selector.ToString());
            return;
        }
        Log.w("Anomaly {0} appears at {1}.", desc.name, position.ToString());
        var entity = new CharacterEntity(desc, position, Vector3.zero, R.game.world);
        var instance = Object.Instantiate(desc.Prefab.asset);
        instance.GetComponent<UnityEngine.NavMeshAgent>().enabled = false;
        // Needs at least one hero, since the new instance is parented under the first hero's
        // parent.
        instance.SetParent(R.game.world.squad.Heroes[0].Instance.transform.parent);
        instance.Init(entity, true);

        // desc came from the dictionary keys in this branch, so the lookup finds its mapped
        // action.
        if (anyExceptExisting)
            instance.Entity.HandleAction(descriptions[desc]);
    }
}
