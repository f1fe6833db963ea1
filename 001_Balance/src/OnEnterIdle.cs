/*
 * Caches the Character found in the animator's parents the first time a state using this behaviour
 * is entered.
 */
using UnityEngine;

public class OnEnterIdle : StateMachineBehaviour
{
    private Character character;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (character == null)
            character = animator.gameObject.GetComponentInParent<Character>();
    }
}
