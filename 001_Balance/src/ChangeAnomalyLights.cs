/*
 * Configures the character's anomaly lights: the room to fill, a light count that grows as
 * anabiosis fuel runs down, the delay, and whether the point light is on.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeAnomalyLights : Balance.ICharacterModifyAction
{
    public int baseCount;
    public int comaProgressMaxCount;
    public float delay;
    public bool fillCharatersCurrentRoom;
    public IEnumerable<Balance.ICharacterModifyAction> Handle(CharacterEntity context)
    {
        var aLights = context.Instance.ALights;
        aLights.SetRoom(fillCharatersCurrentRoom ? context.room.Shape : null);

        // comaProgress is 1 minus the normalized fuel, or 1 without an anabiosis entity. For
        // example, fuel 0.25 with base 2 and max 8 gives 2 + (int)(0.75 × 8) = 8 lights.
        var comaProgress = 1-(context.AnabiosisEntity == null ? 0.0f : context.AnabiosisEntity.NormalizeFuel);
        aLights.SetCount(baseCount + (int)(comaProgress * comaProgressMaxCount));
        aLights.SetDelay(delay);
        // The point light depends only on baseCount being positive, not on the computed count.
        if (baseCount > 0)
            aLights.ChangePointLight(true);
        else
            aLights.ChangePointLight(false);

        yield break;
    }
}
