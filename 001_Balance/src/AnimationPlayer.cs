/*
 * Plays animator states on layer 0 from their first frame and runs callbacks when a state exits or
 * when a named animation event arrives. Pending callbacks live in two dictionaries:
 * stateExitHandlers, keyed by state name hash and fed by the SMBEvents exit event, and
 * animationHandlers, keyed by "state.event" strings and fed by animation events that call
 * OnAnimationEvent. Each entry is removed before it runs, so a callback fires once. The coroutine
 * variants register a callback that sets a local flag, then yield every frame until it is set, so
 * they never finish if that signal never comes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationPlayer : MonoBehaviour {
  public delegate void AnimationHandler();

  /// <summary>
  /// Event name used by the completion variants; a clip must send "{state}.complete" to
  /// OnAnimationEvent for them to fire.
  /// </summary>
  const string kCompleteEvent = "complete";

  public Animator animator { get; private set; }

  
  /**
   * Caches the hash value of the animation names to prevent continous string to hash conversion
   * {
   *   "animationName" : hashCode
   * }
   */
  Dictionary<string, int> animationHashCache;
  
  /**
   * Handlers for AnimationEvents in different states
   * {
   *  "{animationName}.{eventName}" : handler
   * }
   */
  Dictionary<int, AnimationHandler> stateExitHandlers;
  /// <summary>
  /// Keyed by GetEventHandlerKey strings, while stateExitHandlers is keyed by the state's
  /// shortNameHash; Dictionary.Add throws on a duplicate key, so each key allows only one pending
  /// callback.
  /// </summary>
  Dictionary<string, AnimationHandler> animationHandlers;
  
  
  private void Awake() {
    animationHashCache = new Dictionary<string, int>();
    stateExitHandlers = new Dictionary<int, AnimationHandler>();
    animationHandlers = new Dictionary<string, AnimationHandler>();
    
    animator = GetComponent<Animator>();

    // The controller must carry an SMBEvents behaviour, or GetBehaviour returns null and this line
    // throws. Awake must run before any Play call because the dictionaries are created here.
    animator.GetBehaviour<SMBEvents>().OnStateExitEvent += OnStateExit;
  }
  
  #region Animation Events

  /**
   * @brief Animation event callback that is attached to different animation clips
   */
  void OnAnimationEvent(string animationEvent) {
    AnimationHandler handler;
    if (!animationHandlers.TryGetValue(animationEvent, out handler))
      return;
    
    // Removed before invoking, so the handler can register a new callback under the same key
    // without Add throwing.
    animationHandlers.Remove(animationEvent);
    handler();
  }

  /**
   * @brief Animation event callback that is attached to different animator state behaviours
   */
  void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    AnimationHandler handler;
    // shortNameHash equals Animator.StringToHash of the state name, the same value PlayReturnHash
    // stores, so the lookup matches.
    if (!stateExitHandlers.TryGetValue(stateInfo.shortNameHash, out handler))
      return;
    
    stateExitHandlers.Remove(stateInfo.shortNameHash);
    handler();
  }
  #endregion
  
  #region Behaviour API

  /**
   * @brief Play the given animation. Instantly plays it from the beginning
   * @param animationName Name of the animation that needs to be played
   */
  public void Play(string animationName) {
    PlayReturnHash(animationName);
  }

  /**
   * @brief Play the given animation and wait for it to finish
   * @param animationName Name of the animation that needs to be played
   * @note The animation needs a state behaviour that broadcasts a OnStateExit event
   * to detect completion
   */
  public IEnumerator PlayAndWait(string animationName) {
    bool finished = false;
    PlayWithHandler(animationName, () => finished = true);
    while (!finished)
      yield return null;
  }

  /**
   * @brief Play the given animation and run the handler once the animation completes
   * @param animationName Name of the animation that needs to be played
   * @param handler AnimationEvent handler for animation completion
   * @note The animation needs a state behaviour that broadcasts a OnStateExit event
   * to detect completion
   */
  public void PlayWithHandler(string animationName, AnimationHandler handler) {
    int animationHash = PlayReturnHash(animationName);
    
    string eventHandlerKey = GetEventHandlerKey(animationName, kCompleteEvent);

    // The callback goes under both keys, and whichever signal comes first removes the other entry
    // so handler runs once; for "attack" the keys are "attack.complete" and
    // StringToHash("attack").
    animationHandlers.Add(eventHandlerKey, () => {
      stateExitHandlers.Remove(animationHash);
      handler();
    });
    
    stateExitHandlers.Add(animationHash, () => {
      animationHandlers.Remove(eventHandlerKey);
      handler();
    });
  }
  
  /**
   * @brief Play the given animation and wait for it to finish
   * @param animationName Name of the animation that needs to be played
   * @note The animation needs a state behaviour that broadcasts a OnStateExit event
   * to detect completion
   */
  public IEnumerator PlayAndWaitStateExit(string animationName) {
    bool stateExited = false;
    PlayWithStateExitHandler(animationName, () => stateExited = true);
    while (!stateExited)
      yield return null;
  }

  /**
   * @brief Play the given animation and run the handler when the given event is encountered
   * @param animationName Name of the animation that needs to be played
   * @param eventName The event that the handler is attached to
   * @param handler AnimationEvent handler for when the event is encountered
   */
  public void PlayWithEventHandler(string animationName, string eventName, AnimationHandler handler) {
    Play(animationName);

    string animationEventHashValue = GetEventHandlerKey(animationName, eventName);
    
    animationHandlers.Add(animationEventHashValue, handler);
  }
  
  /**
   * @brief Play the given animation and wait for it to finish
   * @param animationName Name of the animation that needs to be played
   * @note The animation needs a complete event attached to the end for the function
   * to detect completion
   */
  public IEnumerator PlayAndWaitForCompleteEvent(string animationName) {
    return PlayAndWaitForEvent(animationName, kCompleteEvent);
  }

  /**
   * @brief Play the given animation and run the handler when the state or the given event is encountered
   * @param animationName Name of the animation that needs to be played
   * @param handler AnimationEvent handler for the animation state
   * @note The animation needs a state behaviour that broadcasts a OnStateExit event to detect
   * completion
   */
  public void PlayWithStateExitHandler(string animationName, AnimationHandler handler) {
    int animationHash = PlayReturnHash(animationName);
    
    // Only the state exit counts here; a "complete" animation event is ignored.
    stateExitHandlers.Add(animationHash, handler);
  }

  /**
   * @brief Play the given animation and wait for it to reach the given event
   * @param animationName Name of the animation that needs to be played
   * @param eventName AnimationEvent to wait for
   */
  public IEnumerator PlayAndWaitForEvent(string animationName, string eventName) {
    bool eventReceived = false;
    PlayWithEventHandler(animationName, eventName, () => eventReceived = true);
    
    while (!eventReceived)
      yield return null;
  }

  /**
   * @brief Play the given animation the complete event is encountered
   * @param animationName Name of the animation that needs to be played
   * @param handler AnimationEvent handler for the animation complete event
   * @note The given animation needs to have a animation event at the end of the clip
   */
  public void PlayWithCompleteEventHandler(string animationName, AnimationHandler handler) {
    PlayWithEventHandler(animationName, kCompleteEvent, handler);
  }
  #endregion

  #region Helpers

  /// <summary>
  /// Returns the hash so callers can key stateExitHandlers by it. Play(hash, 0, 0f) targets layer 0
  /// at normalized time 0, restarting the state even when it is already playing.
  /// </summary>
  int PlayReturnHash(string animationName) {
    int animationHash;
    
    // Check cache if state's hash was calculated previously
    if (!animationHashCache.TryGetValue(animationName, out animationHash)) {
      animationHash = Animator.StringToHash(animationName);
      animationHashCache.Add(animationName, animationHash);
    }

    // Play the given animation or state
    animator.Play(animationHash, 0, 0f);
    
    return animationHash;
  }
  
  static string GetEventHandlerKey(string animationName, string eventName) {
    // "attack" and "hit" give "attack.hit"; the animation event's string parameter must match this
    // exactly, because the name is not normalized.
    return string.Format("{0}.{1}", animationName, eventName);
  }
  #endregion
}
