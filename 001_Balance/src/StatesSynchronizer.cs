/*
 * Links a master and a slave state prop, so a state change on one is mapped through a
 * PropsAndStates asset and applied to the other. Synchronize registers the link on both props and
 * pushes the master's current state to the slave. Desynchronize removes the entries that use the
 * same asset. SetActive decides whether the master or this link's slave is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Action = System.Action;

public class StatesSynchronizer
{
	[SerializeField] readonly KeyValuePair<StatePropEntity, StatePropEntity> props;
	[SerializeField] readonly PropsAndStatesTable.PropsAndStates propsAndStates;

	private StatesSynchronizer(StatePropEntity master, StatePropEntity slave, PropsAndStatesTable.PropsAndStates propsAndStates)
	{
		props = new KeyValuePair<StatePropEntity, StatePropEntity>(master, slave);
		this.propsAndStates = propsAndStates;
	}

	public StatePropEntity Master
	{
		get { return props.Key; }
	}

	public StatePropEntity Slave
	{
		get { return props.Value; }
	}

	public PropsAndStatesTable.PropsAndStates Asset
	{
		get { return propsAndStates; }
	}

	public bool IsSlaveActive
	{
		get;
		private set;
	}

	public void SetActive(bool master)
	{
		Master.Synchronizers.ForEach(sync => sync.IsSlaveActive = false);
		// Every slave linked to this master is made unavailable first, so after the call at most
		// one of them is available.
		Master.Synchronizers.Select(sync => sync.Slave).ForEach(slave => slave.Instance.IsAvailable = false);
		IsSlaveActive = !master;
		// Each side is available only if its room is too: with master false and the slave's room
		// unavailable, both end up unavailable.
		Master.Instance.IsAvailable = master && Master.Instance.IsRoomAvailable;
		Slave.Instance.IsAvailable = !master && Slave.Instance.IsRoomAvailable;
	}

	public static StatesSynchronizer Synchronize(StatePropEntity master, StatePropEntity slave, PropsAndStatesTable.PropsAndStates propsAndStates)
	{
		var synchronizer = new StatesSynchronizer(master, slave, propsAndStates);
		master.Synchronizers.Add(synchronizer);
		slave.Synchronizers.Add(synchronizer);
		synchronizer.SyncState(master);
		LogModule<LogModuleConfigs.Global>.i("Synchronized master {0} with slave {1}.", master.name, slave.name);
		return synchronizer;
	}

	public void Desynchronize()
	{
		// Single throws unless exactly one synchronizer on each prop uses this asset.
		StatesSynchronizer masterSynchronizer = Master.Synchronizers.Single(sync => sync.Asset == Asset);
		StatesSynchronizer slaveSynchronizer = Slave.Synchronizers.Single(sync => sync.Asset == Asset);
		Master.Synchronizers.Remove(masterSynchronizer);
		Slave.Synchronizers.Remove(slaveSynchronizer);
		LogModule<LogModuleConfigs.Global>.i("Desynchronized master {0} from slave {1}.", Master.name, Slave.name);
	}

	public void SyncState(StatePropEntity author, string stateName = null)
	{
		if(string.IsNullOrEmpty(stateName))
		{
			// With no name given and no current state, nothing is synced.
			if(author.CurrentState == null)
				return;

			stateName = author.CurrentState.Name;
		}

		string mapedState = Asset.MapState(author.Props, stateName);

		bool isMaster = author == Master;

		if(isMaster)
			Slave.SetState(mapedState, false, null);
		else
			Master.SetState(mapedState, true, null);
	}
}
