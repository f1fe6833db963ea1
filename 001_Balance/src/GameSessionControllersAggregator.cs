/*
 * The running game session of the world scene, reached through R.game: the world, its environment,
 * scheduler, story, progress actions, random source and dungeon. The statics manage the one save
 * file in the save folder of GameSettings: Save writes the session as JSON (after OnBeforeSaveGame
 * and OnSaveGame let objects store their state), SaveExist tells whether a save of the current
 * format is there, OldSaveExist whether only a save of an earlier format is, and ClearWorld deletes
 * them.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Balance;
using FullSerializer;
using UnityEngine;

public class GameSessionControllersAggregator : SingletonComponent<GameSessionControllersAggregator>
{
	private class Log : LogModule<LogModuleConfigs.Global>
	{ }

	/// <summary>
	/// Raise this when the save layout changes; saves written in another format can't be loaded.
	/// </summary>
	private const int kSaveFormat = 1;
	private const string kSaveFilePrefix = "session_v";

	public static bool supressSaving;

	public class GameSessionSave
	{
		public ArcticBaseEntity world;
		public ArcticBaseConfig.ZoneIndex selectedZone = new ArcticBaseConfig.ZoneIndex();
		public Squad squad;
		public bool isEasyMode;
		public Story story;
		public double timeSinceStartInSec;
		public uint seed;

		/// <summary>
		/// App version the save was written with.
		/// </summary>
		public int versionMajor;
		public int versionFeature;
		public int versionBugfix;
	}

	public ArcticBaseDungeon Dungeon;

	public GameSessionEnvironment env { get; private set; }
	public IGameTimeScheduler scheduler { get; private set; }
	public System.Random random { get; private set; }

	public ArcticBaseEntity world
	{
		get { return env.world; }
	}

	public ProgressActions progress
	{
		get { return env.ProgressActions; }
	}

	public IStory story
	{
		get { return env.story; }
	}

	public bool IsFinalZone
	{
		get { return world != null && world.isCurrentZoneFinal; }
	}

	public event Action OnBeforeSaveGame;
	public event Action OnSaveGame;

	/// <summary>
	/// Zone the next world scene load builds, kept in the save.
	/// </summary>
	private ArcticBaseConfig.ZoneIndex selectedZone = new ArcticBaseConfig.ZoneIndex();

	public static bool SaveExist
	{
		get { return File.Exists(SaveFilePath); }
	}

	public static bool OldSaveExist
	{
		get { return !SaveExist && SaveFiles().Length != 0; }
	}

	public static string GetFullSavePath(string fileName)
	{
		return Path.Combine(B.gameSettings.save.savePath, fileName);
	}

	private static string SaveFilePath
	{
		get { return GetFullSavePath(kSaveFilePrefix + kSaveFormat + ".json"); }
	}

	private static string[] SaveFiles()
	{
		var folder = GetFullSavePath(string.Empty);
		return Directory.Exists(folder) ? Directory.GetFiles(folder, kSaveFilePrefix + "*.json") : new string[0];
	}

	public static void ClearWorld()
	{
		foreach (var file in SaveFiles())
		{
			File.Delete(file);
		}
		Log.i("Saved world cleared");
	}

	public static void Save()
	{
		var game = Instance;
		// The tutorial's world is not the player's game: the save is left as it was.
		if (supressSaving || game == null || game.env == null || game.world == null || MainMenuScene.TutorialSelected)
		{
			Log.i("Game not saved: saving suppressed, no session or the tutorial");
			return;
		}

		if (game.OnBeforeSaveGame != null)
			game.OnBeforeSaveGame();
		if (game.OnSaveGame != null)
			game.OnSaveGame();

		var version = GameApplication.Version.Split('.');
		var save = new GameSessionSave
		{
			world = game.world,
			selectedZone = game.selectedZone,
			squad = game.world.squad,
			isEasyMode = game.world.isEasyMode,
			story = (Story)game.story,
			timeSinceStartInSec = game.env.TimeSinceStartInSec,
			seed = R.Seed,
			versionMajor = VersionPart(version, 0),
			versionFeature = VersionPart(version, 1),
			versionBugfix = VersionPart(version, 2)
		};

		Directory.CreateDirectory(GetFullSavePath(string.Empty));
		var result = fsJsonSerializer.TrySerialize(save, new FileInfo(SaveFilePath));
		if (result.Failed)
			Log.e("Game save failed: {0}", result.FormattedMessages);
		else
			Log.i("Game saved to {0}", SaveFilePath);
	}

	private static int VersionPart(string[] parts, int index)
	{
		int value;
		return index < parts.Length && int.TryParse(parts[index], out value) ? value : 0;
	}

	/// <summary>
	/// Starts the game over: the save is deleted (the tutorial leaves it alone) and the world scene
	/// loads a new world with the same team (the selection was cleared once the first world was
	/// built).
	/// </summary>
	public void Restart()
	{
		SceneCharactersSelection.electedCharacters.AddRange(world.squad.KnownCharacters.Where(c => c.Description.Prefab.asset is Hero).Select(c => c.Description));
		if (!MainMenuScene.TutorialSelected)
			ClearWorld();
		MainMenuScene.LoadWorldScene();
	}

	/// <summary>
	/// Makes the next world scene load build a final zone, and saves so that load finds it. The
	/// first final zone is index 0; from there the next is the alien ship, index 1.
	/// </summary>
	public void SetNextFinalZone()
	{
		selectedZone = new ArcticBaseConfig.ZoneIndex
		{
			type = ZoneListType.Final,
			index = world.isCurrentZoneFinal ? 1 : 0
		};
		Save();
	}

	private GameTimeScheduler clock;
	private GameSessionSave save;

	/// <summary>
	/// Sets up the session's environment, clock, random source and story: the saved ones when a
	/// save of the current format is there, new ones otherwise. The world is built or loaded in
	/// Start, once the scene's objects are awake.
	/// </summary>
	protected override void AwakeSingleton()
	{
		// The tutorial builds its own world and leaves the player's save alone.
		save = (MainMenuScene.TutorialSelected ? null : LoadSave()) ?? new GameSessionSave { squad = new Squad() };
		if (save.world == null && MainMenuScene.TutorialSelected)
			save.selectedZone = new ArcticBaseConfig.ZoneIndex { type = ZoneListType.Tutorial };
		selectedZone = save.selectedZone;
		if (save.world != null)
			R.Seed = save.seed;

		env = new GameSessionEnvironment();
		env.ProgressActions = new ProgressActions(env);
		clock = new GameTimeScheduler(env.ProgressActions, save.world != null ? save.timeSinceStartInSec : 0);
		env.gameTime = clock;
		scheduler = clock;
		random = new System.Random();

		// The clock stands still until the loading screen is clicked away.
		scheduler.Stop();
	}

	private static GameSessionSave LoadSave()
	{
		if (!SaveExist)
			return null;
		GameSessionSave loaded = null;
		var result = fsJsonSerializer.TryDeserialize(new FileInfo(SaveFilePath), out loaded);
		if (result.Failed)
		{
			Log.e("Game load failed: {0}", result.FormattedMessages);
			return null;
		}
		Log.i("Game loaded from {0}", SaveFilePath);
		return loaded;
	}

	private IEnumerator Start()
	{
		var story = save.story ?? new Story(B.worldGeneration.story, env);
		env.story = story;
		Dungeon.BuildOrLoad(env, save, B.ABC, MainMenuScene.isEasyMode);
		yield return Dungeon.syncCoroutine;

		// The quests' conditions read the built world.
		if (save.story != null)
			story.SetEnv(env);
		else
			story.Start();

		SceneObj<World>.SceneInstance.Load(world);
		world.SetCurrentZone(world.CurrentZone ?? world.ZoneEntities[0]);
		SceneObj<GamePanel>.SceneInstance.InstantiateMapWindow();
		SceneObj<GamePanel>.SceneInstance.InstantiateBioWindow();
		SceneObj<GamePanel>.SceneInstance.InstantiateInventory();
		var miniMap = SceneObj<GamePanel>.SceneInstance.mapWindow.GetComponentInChildren<MiniMapUI>(true);
		if (miniMap != null)
			miniMap.InitForOfWar();
		scheduler.Schedule(world);
		LoadingScreen.LoadComplete();
	}

	private void Update()
	{
		clock.Tick(Time.deltaTime);
	}
}
