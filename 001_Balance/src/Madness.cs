using System;

using Balance;

using FullInspector;

using UnityEngine;

using UniLinq;

public class Madness : Effect { }

public interface IMadnessRestriction {
    bool CanApply(CharacterEntity character, Madness madness);
}

/// <summary>
/// Если character или любой другой герой в отряде имеет безумие ИЗ СПИСКА list, то призвать новое безумие нельзя
/// </summary>
public class RestrictMadnessByOther : IMadnessRestriction {
    public Madness[] list;

    public bool checkAllCharacters = false;

    public bool CanApply(CharacterEntity character, Madness madness) {
		if (checkAllCharacters) {
            // True only when no hero in the squad has any madness from the list; an empty list
            // always allows.
            var everyMad = list.All(m => R.game.env.squad.Characters.All(c => !c.HasEffect(m)));
            if (!everyMad) LogModule<LogModuleConfigs.Global>.i("MadnessRestricted By Other!");
            return everyMad;
        } else {
        	// Checks only the given character, not the rest of the squad.
        	return list.All(m => !character.HasEffect(m));
        }
    }
}

/// <summary>
/// Безумия с этим рестриктом можно применить только в текущей локации, не входящей в список zones
/// </summary>
public class RestrictMadnessByZone : IMadnessRestriction {
    public ArcticZoneConfig[] zones;

    public bool CanApply(CharacterEntity character, Madness madness) {
        var cur = R.game.world.CurrentZone;
        // With no current zone the madness is refused, even if zones is empty.
        return cur != null && !zones.Contains(cur.Shape.config);
    }
}

/// <summary>
/// Ограничивает общее применение
/// </summary>
public class RestrictByCount : IMadnessRestriction {
    public int numberOfTriggering;

    public bool CanApply(CharacterEntity character, Madness madness) {
        var sum = 0;

        foreach (CharacterEntity heroEntity in R.game.env.squad.Heroes)
        {
            // TryGetValue leaves count at zero for heroes that never had this madness, so the sum
            // counts squad-wide applications.
            heroEntity.EffectAppliedTimes.TryGetValue(madness, out var count);
            sum += count;
        }
        // A numberOfTriggering of zero or below always blocks.
        return sum < numberOfTriggering;
    }
}
