/*
 * Base for animator state behaviours that run Action once per visit to a state. Action fires as
 * soon as normalizedTime reaches the threshold, or on exit if it never did, which is always the
 * case when onExitOnly is set. The owning Character is looked up once, on first enter.
 */
using UnityEngine;

public abstract class AnimationStateEvent : StateMachineBehaviour
{
	[SerializeField, Range(0, 1)] float normalizedTime;
	[SerializeField] bool onExitOnly;
	bool shoot;

	protected Character character;

	protected virtual bool IsMet(AnimatorStateInfo stateInfo)
	{
		// With a threshold of 0.5 on a 2-second clip, Action fires about one second in.
		return stateInfo.normalizedTime >= normalizedTime && !onExitOnly;
	}

	private void UpdateAnimation(Animator animator, AnimatorStateInfo stateInfo)
	{
		if(!shoot && IsMet(stateInfo))
		{
			shoot = true;
			Action(animator);
		}
	}

	public sealed override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		character = character ?? animator.GetComponentInParent<Character>();
		UpdateAnimation(animator, stateInfo);
		OnEnter();
	}

	public sealed override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		UpdateAnimation(animator, stateInfo);
		OnUpdate(animator, stateInfo);
	}

	public sealed override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(shoot == false)
			Action(animator);
		// Resetting here lets the next visit to the state fire again.
		shoot = false;
		OnExit();
	}

	protected abstract void Action(Animator animator);
	protected virtual void OnEnter(){}
	protected virtual void OnUpdate(Animator animator, AnimatorStateInfo stateInfo){}
	protected virtual void OnExit(){}
}
