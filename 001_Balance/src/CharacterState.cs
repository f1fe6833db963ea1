/*
 * Base animator state that reports itself to its owning Character. Init copies the movement,
 * selection, control, task and action settings from a config; without Init, StateName falls back
 * to the enum name. On enter, the Character must accept the state through SetCharacterState before
 * the subclass hook runs. The exit hook runs in every case.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterState : StateMachineBehaviour
{
	[SerializeField] StateType state;

	public string StateName
	{
		get { return Config == null ? state.ToString() : Config.name; }
	}

	public StateType State
	{
		get { return state; }
	}

	protected Character character;
	public Balance.CharStateConfig Config { get; private set; }
	public bool CanMove { get; private set; }
	public bool CanSelect { get; private set; }
	public bool CanControl { get; private set; }
	public List<Balance.Task> Tasks { get; private set; }
	public Balance.ICharacterModifyAction[] OnEnterActions { get; private set; }
	public Balance.ICharacterModifyAction[] OnExitActions { get; private set; }

	/// <summary>
	/// Must run before the state is used; until then the Can flags are false, and Tasks and both
	/// action arrays are null.
	/// </summary>
	public void Init(Balance.CharStateConfig config)
	{
		CanMove = config.CanMove;
		CanSelect = config.CanSelect;
		CanControl = config.CanControl;
		Tasks = config.Tasks;
		OnEnterActions = config.OnStateEnterActions;
		OnExitActions = config.OnStateExitActions;
		Config = config;
	}

	public sealed override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		character = character ?? animator.gameObject.GetComponentInParent<Character>();
		if(B.worldGeneration.Editor.logCharacterAgent && character != null && character.Entity != null)
			LogModule<LogModuleConfigs.Global>.i("Animator {0} enters into state {1} of type {2}.", character.Entity.name, StateName, State.ToString());

		bool success = character.SetCharacterState(this, null);
		if(success)
		{
			// CanSelect is read after the switch, so a selected character that enters an
			// unselectable state is reported to InputController.
			if(!character.CanSelect && character.IsThisSelected)
				InputController.CharacterSelected();

			OnCharacterStateEnter();
		}
	}

	public sealed override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(B.worldGeneration.Editor.logCharacterAgent && character != null && character.Entity != null)
			LogModule<LogModuleConfigs.Global>.i("Animator {0} exits from state {1} of type {2}.", character.Entity.name, StateName, State.ToString());
		OnCharacterStateExit();
	}

	protected virtual void OnCharacterStateEnter()
	{}

	protected virtual void OnCharacterStateExit()
	{}

	public enum StateType
	{
		Idle,
		Dead,
		Busy,
		Disappear,
		Anabiosis,
		Carried,
		Alive,
	}
}
