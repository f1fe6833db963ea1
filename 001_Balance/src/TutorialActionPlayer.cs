/*
 * Splits players into two bases. The non-generic base is keyed by Type in the registry and accepts
 * any action. The generic base casts the action to T and receives the sub-action player.
 */
using System;
using System.Collections;

using UnityEngine;

using Balance.TutorialActions;


public abstract class TutorialActionPlayer : MonoBehaviour, ITutorialActionPlayer
{
  public abstract Type Type { get; }

  public abstract IEnumerator PlayAction(TutorialActionBase action);


  protected class Log : LogModule<LogModuleConfigs.Tutorial> {}
}

public abstract class TutorialActionPlayer<T> : TutorialActionPlayer, ISubTutorialActionPlayerUser
    where T : TutorialActionBase
{
  protected ISubTutorialActionPlayer subActionPlayer;


  void ISubTutorialActionPlayerUser.SetSubTutorialActionPlayer(ISubTutorialActionPlayer subActionPlayer)
  {
    // Set by TutorialActionPlayers.Awake after registration; null before that.
    this.subActionPlayer = subActionPlayer;
  }


  public override Type Type { get { return typeof(T); } }

  public override IEnumerator PlayAction(TutorialActionBase action)
  {
    // The cast throws for an action of another type, so the registry must route actions by Type.
    return PlayAction((T)action);
  }

  public abstract IEnumerator PlayAction(T action);
}
