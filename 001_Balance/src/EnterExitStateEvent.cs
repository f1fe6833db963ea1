/*
 * Base state behaviour that calls Action(true) on state enter when onEnter is set and
 * Action(false) on exit when onExit is set. The owning Character is found once, on first enter.
 */
using UnityEngine;

public abstract class EnterExitStateEvent : StateMachineBehaviour
{
	[SerializeField] protected bool onEnter;
	[SerializeField] protected bool onExit;
	protected Character character;

	public sealed override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		character = character ?? animator.GetComponentInParent<Character>();
		if(onEnter)
			Action(true);
	}

	public sealed override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(onExit)
			Action(false);
	}

	protected abstract void Action(bool onEnter);
}
