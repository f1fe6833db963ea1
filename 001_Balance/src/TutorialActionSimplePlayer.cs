/*
 * Base for players whose work is one synchronous call. The iterator body, including that call,
 * runs on the first MoveNext, so the action completes in that same step.
 */
using System;
using System.Collections;

using UnityEngine;

using Balance.TutorialActions;


public abstract class TutorialActionSimplePlayer<T> : ITutorialActionPlayer
  where T : TutorialActionBase
{
  public Type Type { get { return typeof(T); } }

  public IEnumerator PlayAction(TutorialActionBase action)
  {
    PlayAction((T)action);
    yield break;
  }

  public abstract void PlayAction(T action);

  protected class Log : LogModule<LogModuleConfigs.Tutorial> {}
}
