/// <summary>
/// On entry the character turns to its current task angle. Each update, it keeps facing the task
/// holder while the active task is done at distance and follows its target.
/// </summary>
public class CharacterBusyByTaskState : CharacterState
{
	protected override void OnCharacterStateEnter()
	{
		character.Angle = character.CurrentTaskAngle;
	}

	public override void OnStateUpdate(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		TaskInstance task = character.Entity.ActiveTask;
		if(task != null)
		{
			if(task.task.AtDistance)
			{
				if(task.task.FollowTarget)
				{
					ITaskHolder target = task.TaskHolder;
					character.Angle = character.GetLookAtAngle(target.InstancePos);
				}
			}
		}
	}
}
