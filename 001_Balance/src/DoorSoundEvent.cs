/*
 * Animation state event that plays a door's open or close sound once per state entry, after the
 * door's configured delay, from a 3D audio source created on entry and destroyed on exit.
 */
using Balance;
using UnityEngine;

public class DoorSoundEvent : AnimationStateEvent
{
	#region Fields

	[SerializeField]
	private bool isOpen;

	private SoundConfig soundConfig;

	private AudioSource source;

	private bool done;

	#endregion

	#region Methods

	#region AnimationStateEvent implementation

	protected override void Action(Animator animator)
	{
		this.source = this.source = AudioSourceCreator.Create3DAudioSource(animator.gameObject);
		done = false;
	}

	protected override void OnUpdate(Animator animator, AnimatorStateInfo stateInfo)
	{
		if (this.done)
		{
			return;
		}

	    // Keeps only the fraction of the state's time, so 2.3 becomes 0.3 and the delay is
	    // compared with the current loop's progress.
	    var normalizedTime = stateInfo.normalizedTime - (int)stateInfo.normalizedTime;
		var door = animator.gameObject.GetComponentInParent<Door>();
		var doorProps = (DoorProps)door.Entity.Props;
	    if (normalizedTime >= doorProps.delay &&  !this.done && doorProps.OpenSound.clips.Count > 0)
	    {
		    if (this.isOpen)
			{
				SoundManager.Instance.PlaySound(this.source, doorProps.OpenSound); 
			}
		    else
		    {
				SoundManager.Instance.PlaySound(this.source, doorProps.CloseSound); 
		    }

		    this.done = true;
	    }
    }

    protected override void OnExit()
	{
		if (this.source != null)
		{
			Object.Destroy(this.source.gameObject);
		}
	}

	#endregion

	#endregion
}
