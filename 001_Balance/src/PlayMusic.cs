using System.Linq;
using UnityEngine;

public class PlayMusic : IStoryEventAction
{
    [SerializeField]
    private double healthValue;
    
    public override void Apply(IGameSessionEnvironment env)
    {
        // Action music plays if the squad has any non-hero, any hero in the squad with health
        // below healthValue, or a zone blocker in the state CanBeOpened.
        var needCombatSilistra = R.game.world.squad.CharactersExceptHeroes.Count > 0;
        var needCombatCycaen =
            R.game.world.squad.Heroes.Any(
                character => character.Instance.Entity.stats[Balance.StatType.Health].value < healthValue &&
                              ((CharacterEntity) character.Instance.Entity).IsInSquad);
        // SingleOrDefault throws if the zone has more than one blocker.
        var zoneBlocker = R.game.world.CurrentZone.Blockers.SingleOrDefault();
        var gameObjectStateController = false;
        if (zoneBlocker != null)
        {
            var gameObjectStateControler = zoneBlocker.InstanceGameObject.GetComponent<GameObjectStateController>();
            gameObjectStateController = gameObjectStateControler != null && gameObjectStateControler.CurrentState.Name == "CanBeOpened";
        }
        if (needCombatSilistra || needCombatCycaen || gameObjectStateController)
            SingletonComponent<MusicManager>.Instance.PlayActionMusic();
        else
            SingletonComponent<MusicManager>.Instance.PlayIdleMusic();
    }
}
