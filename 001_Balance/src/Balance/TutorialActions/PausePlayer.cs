/*
 * Waits for the configured time and then plays the sub-actions in order. When blockUI is set, UI
 * input is disabled around both the wait and the sub-actions.
 */
using System.Collections;

using UnityEngine;
using Logs.Internal;


namespace Balance.TutorialActions
{
  public class PausePlayer : TutorialActionPlayer<Pause>
  {
    public override IEnumerator PlayAction(Pause action)
    {
      if (action.blockUI)
        Singleton<UIDisableInput>.Instance.DisableInput();
      if (!action.zeroTimeScale)
      {
        // WaitForSeconds follows scaled time, so the zero-time-scale branch below counts unscaled
        // time instead.
        yield return new WaitForSeconds(action.seconds);
        if (action.actions != null)
          foreach (var act in action.actions)
            yield return subActionPlayer.Play(act);
      }
      else
      {
        {
          var time = Time.unscaledTime;
          var originalTimeScale = Time.timeScale;
          // Time stays frozen through the sub-actions as well, and is restored only after they
          // finish.
          Time.timeScale = 0;
          while (Time.unscaledTime < time + action.seconds)
            yield return null;
          if (action.actions != null)
            foreach (var act in action.actions)
              yield return subActionPlayer.Play(act);
          Time.timeScale = originalTimeScale;
        }
      }
      if (action.blockUI)
        Singleton<UIDisableInput>.Instance.EnableInput();
    }
  }
}
