/*
 * Builds a new arctic base world or restores the one in a save, and then, once building or theme
 * reapplication is done, syncs world state and builds inspection and characters. BuildOrLoad
 * drives the path and hands the zone choice to the config before building. ActiveModel and Config
 * each create or fetch their value only on first access.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Balance;
using DungeonArchitect;
using UnityEngine;

public class ArcticBaseDungeon : Dungeon
{
	ArcticBaseEntity arcticBase;
	ArcticBaseConfig config;

	public override IDungeonModel ActiveModel
	{
		get
		{
			if (arcticBase == null)
				arcticBase = new ArcticBaseEntity(Config as ArcticBaseConfig, new Squad());

			return arcticBase;
		}
	}

	public override IDungeonConfig Config
	{
		get
		{
			if (config == null)
				config = B.worldGeneration.ArcticBaseConfig;
			return config;
		}
	}

	public Coroutine syncCoroutine;

	public bool wasLoaded;
	public GameSessionControllersAggregator.GameSessionSave wasLoadedFromSave;
	public bool justStarted;

	public void BuildOrLoad(GameSessionEnvironment env, GameSessionControllersAggregator.GameSessionSave save, ArcticBaseConfig config, bool isEasyMode)
	{
		var world = save.world;
		// A Final zone is always regenerated, even when the save holds a world, but it still
		// counts as loaded, so justStarted stays false and easy mode comes from the save.
		if (world == null || save.selectedZone.type == ZoneListType.Final)
		{
			wasLoaded = save.selectedZone.type == ZoneListType.Final;
			justStarted = !wasLoaded;

			LoadingScreen.ProgressStep = LoadingScreen.ProgressStepOnGenerate;
			world = new ArcticBaseEntity(config, save.squad);

			world.isCurrentZoneFinal = save.selectedZone.type == ZoneListType.Final;
			// The alien ship is the Final zone at index 1.
			world.isCurrentZoneAlienShip = world.isCurrentZoneFinal && save.selectedZone.index == 1;
			env.world = world;
			arcticBase = world;

			this.config = config;
			// This must be set before Build(), because the config's GetZoneList reads it once and
			// then clears it.
			this.config.SelectedZone = save.selectedZone;

			Build();
		}
		else
		{
			wasLoaded = true;
			justStarted = !wasLoaded;

			LoadingScreen.ProgressStep = LoadingScreen.ProgressStepOnLoad;
			env.world = world;
			arcticBase = world;

			this.config = config;

			// Validation runs before the theme coroutine, so props are already pruned when the
			// theme is reapplied.
			ValidateLoadedWorld(world);

			buildCoroutine = StartCoroutine(ReapplyThemeRoutine());
		}

		wasLoadedFromSave = wasLoaded ? save : null;

		InputController.LockCameraMove = world.isCurrentZoneFinal;

		if (!wasLoaded)
			env.world.isEasyMode = isEasyMode;
		else
			env.world.isEasyMode = save.isEasyMode;

		syncCoroutine = StartCoroutine(SyncCoroutine());
	}

	void ValidateLoadedWorld(ArcticBaseEntity world)
	{
		// The count is taken before removal so that the log reports how many props were removed.
		var count = world.ZoneEntities.Sum(z => z.OtherProps.Count(p => p.isCreatedByInstantiator));
		world.ZoneEntities.ForEach(z => z.OtherProps.RemoveAll(p => p.isCreatedByInstantiator));
		Log.i("ValidateLoadedWorld: removed CreatedByInstantiator props: " + count);

		var statePropEntities = world.AllProps.OfType<StatePropEntity>().ToList();
		foreach(var p in statePropEntities)
		{
			if (p.Synchronizers != null)
			{
				// Only the first synchronizer is checked; a prop whose master is a different prop
				// has its props destroyed.
				var sync = p.Synchronizers.FirstOrDefault();
				if (sync != null && sync.Master != p)
				{
					p.DestroyProps();
				}
			}
		}
	}

	IEnumerator SyncCoroutine()
	{
		// Waits on the build or reapply coroutine, so syncing and character building start only
		// after it ends.
		yield return buildCoroutine;
		GenLog.Report();
		arcticBase.SyncState();
		((ArcticBaseDungeonBuilder) dungeonBuilder).BuildInspectionAndCharacters();
	}

	IEnumerator ReapplyThemeRoutine() {
		// Waits one frame before setting the entity config and reapplying the theme.
		yield return null;
		((ArcticBaseDungeonBuilder) dungeonBuilder).SetEntityConfig(config, arcticBase);
		yield return ReapplyTheme();
	}
	
	

	public override void PrintInfo()
	{
	}
}
