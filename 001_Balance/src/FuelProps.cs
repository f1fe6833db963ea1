/*
 * Base class for props that burn fuel. Each subclass supplies its concrete entity through
 * GetEntity, and CreateEntity fills that entity with these props and the serialized starting fuel
 * before building its states.
 */
using UnityEngine;
using System;

public abstract class FuelProps : Balance.CommonProps
{
	[SerializeField]
	protected float initFuelAmount;
	public string[] showProgressIconStates;

	public float FuelComsuption { get; private set; }
	public float StartFuelConsumption { get; private set; }
	public string IdleStateName { get; private set; }
	public Balance.ITaskAction[] OnIdleState { get; private set; }
	public string WorkingStateName { get; private set; }
	public Balance.ITaskAction[] OnWorkState { get; private set; }
	public float MaxFuelAmount { get; private set; }
	public TaskIconTag ProgressIcon { get; private set; }
	public bool AlsoCheckConsumption { get; private set; }

	protected abstract FuelEntity GetEntity ();

	public override PropsEntity CreateEntity (System.Random random = null)
	{
		var entity = GetEntity ();
		entity.Props = this;
		entity.CurrentProps = this;
		entity.StartFuel = initFuelAmount;
		// Runs after StartFuel is set. When no states are configured, PrepareStates returns
		// without adding or selecting any state.
		PrepareStates (entity, random);
		return entity;
	}
}
