/*
 * Chooses action music when the squad has non-hero characters, when a hero still in the squad has
 * health below healthValue, or when the zone's blocker is in the CanBeOpened state; otherwise it
 * chooses idle music.
 */
using System.Linq;
using UnityEngine;

public class PlayMusic : IStoryEventAction
{
    [SerializeField]
    private double healthValue;
    
    public override void Apply(IGameSessionEnvironment env)
    {
        var hasNonHeroInSquad = R.game.world.squad.CharactersExceptHeroes.Count > 0;
        var hasWoundedHero =
            R.game.world.squad.Heroes.Any(
                character => character.Instance.Entity.stats[Balance.StatType.Health].value < healthValue &&
                              character.Instance.Entity.IsInSquad);
        // SingleOrDefault yields null for a zone without blockers and throws if there is more than
        // one.
        var zoneBlocker = R.game.world.CurrentZone.Blockers.SingleOrDefault();
        var blockerCanBeOpened = false;
        if (zoneBlocker != null)
        {
            var stateController = zoneBlocker.InstanceGameObject.GetComponent<GameObjectStateController>();
            blockerCanBeOpened = stateController != null && stateController.CurrentState.Name == "CanBeOpened";
        }
        if (hasNonHeroInSquad || hasWoundedHero || blockerCanBeOpened)
            SingletonComponent<MusicManager>.Instance.PlayActionMusic();
        else
            SingletonComponent<MusicManager>.Instance.PlayIdleMusic();
    }
}
