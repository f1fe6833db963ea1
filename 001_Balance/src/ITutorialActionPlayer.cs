/*
 * Plays tutorial actions of one Type, each as an IEnumerator.
 */
using Balance.TutorialActions;
using System;
using System.Collections;

public interface ITutorialActionPlayer {
    Type Type { get; }
    IEnumerator PlayAction(TutorialActionBase action);
}
