/*
 * Runs one tutorial action or a sequence of them, returning the Unity Coroutine that does so.
 */
using Balance.TutorialActions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface ISubTutorialActionPlayer {
    Coroutine Play(TutorialActionBase action);
    Coroutine Play(IEnumerable<TutorialActionBase> actions);
}
