/*
 * Holds one player per action type and runs tutorial actions as coroutines. Awake builds the
 * player table and hands itself to every player that plays nested actions. Play filters a single
 * action and dispatches it. The sub-play entry points let players start nested actions for the
 * tutorial on top of the stack of tutorials being played.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Balance.TutorialActions;
using FullInspector;


public class TutorialActionPlayers : BaseBehavior, ISubTutorialActionPlayer
{
  [SerializeField]
  protected TutorialActionPlayer[] playersPrefabs;

  Dictionary<Type, ITutorialActionPlayer> players;


  /// <summary>
  /// A tutorial is pushed for the length of each player's run, so nested plays started from inside
  /// that run can Peek it.
  /// </summary>
  Stack<TutorialInstance> currentlyPlayedTutorials;

  GameObject playersHolder;


  public TutorialActionPlayers()
  {
  }


  Coroutine ISubTutorialActionPlayer.Play(TutorialActionBase action)
  {
    // Peek throws on an empty stack, so this works only while some player is running.
    return StartCoroutine(Play(currentlyPlayedTutorials.Peek(), action));
  }

  Coroutine ISubTutorialActionPlayer.Play(IEnumerable<TutorialActionBase> actions)
  {
    return StartCoroutine(SubPlayImpl(currentlyPlayedTutorials.Peek(), actions));
  }


  protected override void Awake()
  {
    base.Awake();

    players = new Dictionary<Type, ITutorialActionPlayer>();
    currentlyPlayedTutorials = new Stack<TutorialInstance>();

    playersHolder = new GameObject("TutorialPlayers");
    playersHolder.SetParent(gameObject);

    // Players that are MonoBehaviours live as components on a child object; plain players are
    // created with new.
    Add(playersHolder.AddComponent<TutorialActionGroupPlayer>());
    Add(playersHolder.AddComponent<TutorialActionConditionalGroupsPlayer>());
    Add(playersHolder.AddComponent<CreateWindowPlayer>());
    Add(playersHolder.AddComponent<PausePlayer>());
    Add(playersHolder.AddComponent<WaitForGameObjectPlayer>());
    Add(playersHolder.AddComponent<WaitForScenePlayer>());
    Add(playersHolder.AddComponent<WaitForWindowClosedPlayer>());
    Add(playersHolder.AddComponent<WaitForWindowStartedPlayer>());
    Add(playersHolder.AddComponent<GoToMainMenuActionPlayer>());
    Add(playersHolder.AddComponent<HighlightQuestPlayer>());
    Add(new SetScrollRectPositionPlayer());

    Add(new GameObjectStateSwitchPlayer());
    Add(new BehaviourStateSwitchPlayer());
    Add(new UnloadCurrentScenePlayer());

    foreach (var tutorialActionPlayerPrefab in playersPrefabs)
    {
      var player = Instantiate(tutorialActionPlayerPrefab);
      player.SetParent(playersHolder);

      Add(player);
    }

    // Injection comes last so that players created from prefabs also receive the sub-action
    // player.
    foreach (var player in players.Values)
      if (player is ISubTutorialActionPlayerUser)
        ((ISubTutorialActionPlayerUser)player).SetSubTutorialActionPlayer(this);
  }

  public void Add(ITutorialActionPlayer player)
  {
    // Dictionary.Add throws if two players claim the same action type.
    players.Add(player.Type, player);
  }

  public IEnumerator Play(TutorialInstance tutorial, TutorialActionBase action)
  {
    // With both the cheat and mark-all flags on, every action ends at once.
    if (R.tutorialController.MarkAllTutorialsCompleted && CheatManager.Enabled)
      yield break;

    while (!Scene.HasActiveScene)
      yield return null;

    if (action == null)
    {
      Log.e("Got null tutorial action, skipping");
      yield break;
    }

    if (!action.Repeatable && tutorial.IsActionCompleted(action))
    {
      Log.i("Skip tutorial action, already completed: {0}", action.ActionId);
      yield break;
    }

    // some actions are just for backward calculation compatibility
    if (!(action is TransactionTutorialAction))
    {
      var player = GetPlayer(action);
      if (player == null)
      {
        Log.e("Tutorial action player for type {0} not found", action.GetType());
        yield break;
      }

      currentlyPlayedTutorials.Push(tutorial);

      var e = player.PlayAction(action);
      // The player's coroutine is stepped here rather than started, so its yields, including
      // awaited sub-coroutines, pass through this coroutine, and the Pop happens only after it
      // ends.
      while (e.MoveNext())
        yield return e.Current;

      currentlyPlayedTutorials.Pop();
    }

    if (!action.Repeatable)
    {
      Log.TODO("Mark quest as completed");
    }
  }

  ITutorialActionPlayer GetPlayer(TutorialActionBase action)
  {
    ITutorialActionPlayer player;
    // Exact type first; otherwise the first registered base type in dictionary enumeration order.
    // For example, a subclass of TutorialActionGroup with no entry of its own falls back to the
    // group player.
    if (players.TryGetValue(action.GetType(), out player))
      return player;

    foreach (var kvp in players)
      if (kvp.Key.IsAssignableFrom(action.GetType()))
        return kvp.Value;
    return null;
  }

  IEnumerator SubPlayImpl(TutorialInstance tutorial, IEnumerable<TutorialActionBase> actions)
  {
    foreach (var action in actions)
    {
      // stop subaction execution if the entire tutorial was closed
      if (currentlyPlayedTutorials.Count == 0)
        break;

      // Each action finishes before the next one starts; Play skips actions that are null, already
      // completed or have no player.
      yield return StartCoroutine(Play(tutorial, action));
    }
  }


  class Log : LogModule<LogModuleConfigs.Tutorial> {}
}
