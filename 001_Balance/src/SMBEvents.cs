/*
 * Turns each StateMachineBehaviour callback into a C# event, so components can follow an
 * Animator's state cycle without subclassing. Unity calls the overrides for states this behaviour
 * is attached to in the controller. Each override raises its matching event only when it has
 * subscribers, because invoking a null delegate would throw. Subscribers reach the instance
 * through the Animator's GetBehaviour, as AnimationPlayer does for OnStateExitEvent.
 */
using UnityEngine;

/**
 * @brief Base class for SMB events that gets triggered during the Unity Animator State cycle
 */
public class SMBEvents : StateMachineBehaviour {
    #region SMB Event Delegates

    /// <summary>
    /// Each delegate mirrors the signature of its override, so handlers receive exactly the
    /// arguments Unity passes.
    /// </summary>
    public delegate void OnStateEnterDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

    public delegate void OnStateExitDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

    public delegate void OnStateIKDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

    /// <summary>
    /// The state machine enter and exit callbacks carry only the sub-state-machine path hash and no
    /// state info or layer.
    /// </summary>
    public delegate void OnStateMachineEnterDelegate(Animator animator, int stateMachinePathHash);

    public delegate void OnStateMachineExitDelegate(Animator animator, int stateMachinePathHash);

    public delegate void OnStateMoveDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

    public delegate void OnStateUpdateDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    #endregion

    #region SMB Event References

    /// <summary>
    /// Declared as events, so outside code can only add or remove handlers and only this class
    /// raises them.
    /// </summary>
    public event OnStateEnterDelegate OnStateEnterEvent;

    public event OnStateExitDelegate OnStateExitEvent;

    public event OnStateIKDelegate OnStateIKEvent;

    public event OnStateMachineEnterDelegate OnStateMachineEnterEvent;

    public event OnStateMachineExitDelegate OnStateMachineExitEvent;

    public event OnStateMoveDelegate OnStateMoveEvent;

    public event OnStateUpdateDelegate OnStateUpdateEvent;
    #endregion

    #region State Behaviours

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (OnStateEnterEvent != null)
            OnStateEnterEvent(animator, stateInfo, layerIndex);
    }

    /// <summary>
    /// Raised when a state this behaviour is attached to is left; stateInfo.shortNameHash
    /// identifies that state and matches Animator.StringToHash of its name.
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (OnStateExitEvent != null)
            OnStateExitEvent(animator, stateInfo, layerIndex);
    }

    /// <summary>
    /// Unity calls this only for layers with the IK pass enabled.
    /// </summary>
    public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (OnStateIKEvent != null)
            OnStateIKEvent(animator, stateInfo, layerIndex);
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash) {
        if (OnStateMachineEnterEvent != null)
            OnStateMachineEnterEvent(animator, stateMachinePathHash);
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash) {
        if (OnStateMachineExitEvent != null)
            OnStateMachineExitEvent(animator, stateMachinePathHash);
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (OnStateMoveEvent != null)
            OnStateMoveEvent(animator, stateInfo, layerIndex);
    }

    /// <summary>
    /// Raised every frame between the state's enter and exit callbacks.
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (OnStateUpdateEvent != null)
            OnStateUpdateEvent(animator, stateInfo, layerIndex);
    }
    #endregion
}
