/*
 * Keeps one live component that routes every statistic and achievement call to a single storefront
 * backend chosen in the inspector, or to an in-memory fallback. Each backend keeps its own local
 * dictionaries so reads are answered at once, and pushes writes to its service or file. A
 * statistic write or an inspector stats push makes the component re-check every locked
 * achievement. An achievement is unlocked when all its conditions pass. Unlocking runs its story
 * actions and may queue a delayed dialog for any character tied to it. Backend Update is driven
 * every frame so service callbacks and queued requests get processed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;
using System.IO;
using FullInspector;

using Steamworks;
using Origin;
using Galaxy.Api;
using System.Text.RegularExpressions;

/// <summary>
/// Unity component that owns the chosen backend for its lifetime and exposes the static Instance
/// used by backends to reach shared settings.
/// </summary>
public class SDK : BaseBehavior
{
	/// <summary>
	/// Backend picked in the inspector; replaced by the in-memory TempSDK when unset or when its
	/// Init reports failure.
	/// </summary>
	[SerializeField]
	ISDKImplementation impl;

	/// <summary>
	/// True while a delayed unlock dialog has started but not yet shown, so the next dialog queued
	/// in that window gets a longer delay.
	/// </summary>
	private bool unlockedToolTipShown = false;

	[FullInspector.InspectorShowIf("ShowOriginIDs")]
	[UnityEngine.SerializeField]
	string csvOriginIDs;

	/// <summary>
	/// Maps achievements to Origin identifiers; filled by FillOriginIDs and read by OriginSDK
	/// through Instance.
	/// </summary>
	[FullInspector.InspectorShowIf("ShowOriginIDs")]
	[UnityEngine.SerializeField]
	Dictionary<Achievement, string> originIDs = new Dictionary<Achievement, string>();

    public static SDK Instance { get; private set; }

	public Achievements Achievements { get; private set; }

	/// <summary>
	/// Later copies destroy themselves and return before touching any backend, so only the first
	/// instance initializes and owns one.
	/// </summary>
	protected override void Awake()
	{ 
		base.Awake();

		if (Instance == null)
		{
			DontDestroyOnLoad(gameObject);
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		// A failed Init is retried once with TempSDK, whose Init always returns true, so a backend
		// is always present after Awake.
		if (impl == null)
		{
			LogModule<LogModuleConfigs.Global>.e("Please choose some sdk before start!");
			impl = new TempSDK();
		}
		bool init = impl.Init(this);
		if (!init)
		{
			impl = new TempSDK();
			init = impl.Init(this);
		}
	}

	/// <summary>
	/// Only the live instance shuts the backend down; destroyed duplicates never initialized one.
	/// </summary>
	private void OnDestroy()
	{
		if (Instance == this)
		{
			impl.Destroy();
			Instance = null;
		}
	}

	private void Update()
	{
		impl.Update();
	}

	/// <summary>
	/// Inspector button that pushes the backend's cached values to its service, then re-evaluates
	/// achievements against them.
	/// </summary>
	[FullInspector.InspectorButton]
	private void UpdateStats()
	{
		if (impl == null) return;

		impl.UpdateStats();
		UpdateAchievements();
	}

	[FullInspector.InspectorButton]
	public void ResetStats()
	{
		if (impl == null) return;

		impl.ResetStats();
	}

	/// <summary>
	/// Walks every achievement, skipping unlocked ones, and unlocks any whose conditions all pass.
	/// An achievement with no conditions passes All and unlocks on the first check.
	/// </summary>
	private void UpdateAchievements()
	{
		foreach (Achievement ach in Achievements.Achs)
		{
			if (GetAchievement(ach)) continue;

            if(ach.Conditions.All(c => c.IsCompleted(this)))
				SetAchievement(ach);
		}
	}

	public int GetStat(PlayerStatTag stat)
	{
		return impl.GetStat(stat);
	}

	/// <summary>
	/// The backend is updated before the re-check, so conditions that read statistics through
	/// GetStat see the new value.
	/// </summary>
	public void SetStat(PlayerStatTag stat, int value)
	{
		impl.SetStat(stat, value);
		UpdateAchievements();
	}

	public bool GetAchievement(Achievement ach)
	{
		return impl.GetAchievement(ach);
	}

	/// <summary>
	/// Marks the achievement in the backend first, then applies each of its story actions to the
	/// game environment.
	/// </summary>
	public void SetAchievement(Achievement ach)
	{
		LogModule<LogModuleConfigs.Global>.i("Achieved {0}!", ach.name);
		impl.SetAchievement(ach);
            foreach (IStoryEventAction action in ach.Actions)
                action.Apply(R.game.env);

		// Character unlock dialogs are skipped outside a scene with a GamePanel or when the
		// settings turn unlocking by achievements off.
		if (SceneObj<GamePanel>.SceneInstanceSilent == null ||
		    Balance.SingletonBalanceObject<Balance.GameSettings>.Instance.DontUnlockByAchievements)
		{
			return;
		}

		// Every character whose UnlockAchievement is this achievement gets its own delayed dialog.
		var heroes = Balance.SingletonBalanceObject<Balance.GameSettings>.Instance.WorldGenerationSettings.ArcticBaseConfig.characters.AllCharacters;
		var found = heroes.Where(hero => hero.UnlockAchievement == ach);
		foreach (Balance.CharacterDescription hero in found)
		{
			// StartCoroutine runs the coroutine up to its first yield at once, so the flag is
			// already set for the next character. For example, two characters tied to one
			// achievement get delays of 1.0 and 2.5 seconds.
			float time = unlockedToolTipShown ? 2.5f : 1.0f;
			StartCoroutine(dellayShowUnlockedHeroes(hero, time));
		}
	}

	/// <summary>
	/// Sets the flag, waits, shows the localized unlocked dialog keyed by the character name plus
	/// "_unlocked", then clears the flag.
	/// </summary>
	private IEnumerator dellayShowUnlockedHeroes(Balance.CharacterDescription hero, float time)
	{
		unlockedToolTipShown = true;
		yield return new WaitForSeconds(time);
		SceneObj<GamePanel>.SceneInstance.ShowDialog(null, hero, LC.T(hero.name + "_unlocked"), 0f, 0f);
		unlockedToolTipShown = false;
	}

	/// <summary>
	/// Shows the Origin ID fields and button in the inspector only when the Origin backend is
	/// selected.
	/// </summary>
	private bool ShowOriginIDs { get { return impl is OriginSDK; } }

	/// <summary>
	/// Reads the CSV at csvOriginIDs and records column 1 as the Origin ID for the achievement
	/// named in column 2.
	/// </summary>
	[FullInspector.InspectorButton]
	[FullInspector.InspectorShowIf("ShowOriginIDs")]
	void FillOriginIDs()
	{
		string x = @"\d+/\d+";
		Regex rx = new Regex(x);
		List<string> lines;
		using (var sr = new StreamReader(csvOriginIDs))
			lines = CSVParser.GetLines(sr.ReadToEnd());
		foreach (string line in lines)
		{
			var items = CSVParser.GetLine(line);

			// Rows whose first column has no digits/digits run, such as a header row, are skipped;
			// the regex is unanchored, so "12/3" anywhere in the cell matches.
			string id = items.FirstOrDefault();
			if (id == null || !rx.IsMatch(id))
				continue;

			// Single throws when no achievement or several achievements share the name in column
			// 2, aborting the fill partway.
			var ach = Achievements.Achs.Single(a => a.name == items[2]);
			originIDs[ach] = items[1];
		}
	}

	/// <summary>
	/// Contract every backend meets: Init returns false to request the fallback, and Update is
	/// called once per frame.
	/// </summary>
	private interface ISDKImplementation
	{
		bool Init(SDK parent);
		void Update();
		
		bool GetAchievement(Achievement ach);
		void SetAchievement(Achievement ach);

		int GetStat(PlayerStatTag stat);
		void SetStat(PlayerStatTag stat, int value);

		void UpdateStats();
		void ResetStats();

		void Destroy();
	}

	/// <summary>
	/// Shared in-memory store of statistic values and unlocked flags; both dictionaries stay null
	/// until CreateCache runs, so every backend calls it in Init before any read or write.
	/// </summary>
	abstract class ILocalCache
	{
		[SerializeField]
        protected Dictionary<PlayerStatTag, int> stats;
    	protected Dictionary<Achievement, bool> achievements;

		[SerializeField]
		private Dictionary<Achievement, bool> Achievements { get { return achievements; } }

		/// <summary>
		/// Builds fresh dictionaries with every configured statistic tag at 0 and every achievement
		/// locked; backends also call it to wipe their cache on reset.
		/// </summary>
		protected void CreateCache(Achievements achs)
		{
			achievements = new Dictionary<Achievement, bool>();
			stats = new Dictionary<PlayerStatTag, int>();
            PlayerStatTag ts = new PlayerStatTag();
			// Each tag name from the game settings becomes a new PlayerStatTag key, so lookups
			// depend on callers' tags matching these keys.
			foreach (string tag in Balance.SingletonBalanceObject<Balance.GameSettings>.Instance.tagSettings.GetTags(ts))
            {
                stats[new PlayerStatTag() { name = tag }] = 0;
            }


            // Add throws on a repeated achievement, so the achievement list must hold no
            // duplicates.
            achs.Achs.ForEach(ach => achievements.Add(ach, false));
		}
	}

	/// <summary>
	/// Fallback backend holding values only in memory; nothing survives a restart and the stats
	/// push and reset buttons do nothing.
	/// </summary>
	class TempSDK : ILocalCache, ISDKImplementation
	{
		public TempSDK() {}

		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);
			return true;
		}

		public void Update() {}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
		}

		public void UpdateStats() {}
		public void ResetStats() {}

		public void Destroy() {}
	}

	/// <summary>
	/// Steam backend answering reads from the local cache and sending writes through Steam user
	/// stats.
	/// </summary>
	class SteamSDK : ILocalCache, ISDKImplementation
	{
		private CGameID gameID;

		private Callback<UserStatsReceived_t> userStatsRecieved;
		private Callback<UserStatsStored_t> userStatsStored;
		private Callback<UserAchievementStored_t> userAchievementStored;

		/// <summary>
		/// Steam calls that return false are retried every frame until they return true, and later
		/// commands wait behind them.
		/// </summary>
		private Queue<Func<bool>> asyncCommands = new Queue<Func<bool>>();

		public SteamSDK() { }

		/// <summary>
		/// Adds SteamManager to this object and fails when it cannot initialize, which makes Awake
		/// switch to TempSDK.
		/// </summary>
		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);

            parent.gameObject.AddComponent<SteamManager>();
			if (!SteamManager.Initialized) {
				LogModule<LogModuleConfigs.Global>.e("SteamManager is not initialized!");
				return false;
			}

			gameID = new CGameID(SteamUtils.GetAppID());
			LogModule<LogModuleConfigs.Global>.i("AppID: {0}, user: {1}, SteamID: {2}.",
				(uint)gameID.m_GameID, SteamFriends.GetPersonaName(), SteamUser.GetSteamID());
			userStatsRecieved = Callback<UserStatsReceived_t>.Create(UserStatsRecieved);
			userStatsStored = Callback<UserStatsStored_t>.Create(UserStatsStored);
			userAchievementStored = Callback<UserAchievementStored_t>.Create(UserAchievementStored);
			// The cache stays at zeros until the stats request completes and UserStatsRecieved
			// copies Steam's values in.
			asyncCommands.Enqueue(SteamUserStats.RequestCurrentStats);

			return true;
		}

		/// <summary>
		/// Runs at most one queued command per frame: the head is invoked and removed only if it
		/// reports success.
		/// </summary>
		public void Update()
		{
			if (SteamManager.Initialized == false) return;

			if (asyncCommands.Any() && asyncCommands.Peek()())
			{
				asyncCommands.Dequeue();
			}
		}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		/// <summary>
		/// The cache updates at once; the unlock is only stored on Steam by a later StoreStats,
		/// such as the one queued by SetStat.
		/// </summary>
		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			SteamUserStats.SetAchievement(ach.name);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		/// <summary>
		/// Every write queues its own StoreStats, so several writes in one frame send several
		/// stores, one per frame.
		/// </summary>
		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			SteamUserStats.SetStat(stat.name, value);
			asyncCommands.Enqueue(SteamUserStats.StoreStats);
		}

		/// <summary>
		/// Writes every cached value to Steam, then queues a single store.
		/// </summary>
		public void UpdateStats()
		{
            foreach (var pair in stats)
			{
				SteamUserStats.SetStat(pair.Key.name, pair.Value);
			}
			asyncCommands.Enqueue(SteamUserStats.StoreStats);
        }

		/// <summary>
		/// Wipes the cache, resets all Steam stats and achievements, stores that, then requests
		/// current stats so the cache reloads from Steam.
		/// </summary>
		public void ResetStats()
		{
			CreateCache(Instance.Achievements);
			SteamUserStats.ResetAllStats(true);
			asyncCommands.Enqueue(SteamUserStats.StoreStats);
			asyncCommands.Enqueue(SteamUserStats.RequestCurrentStats);
		}

		public void Destroy()
		{

		}

		/// <summary>
		/// Ignores results for another game or failed requests; otherwise overwrites cached flags
		/// and values with Steam's, keeping the old entry for any name Steam doesn't know.
		/// </summary>
		private void UserStatsRecieved(UserStatsReceived_t userStats)
		{
			LogModule<LogModuleConfigs.Global>.i("UserStatsReceived_t result is {0}!", userStats.m_eResult);
			if (gameID.m_GameID != userStats.m_nGameID || userStats.m_eResult != EResult.k_EResultOK)
				return;

			// Keys are copied to a list first, because assigning values while enumerating the
			// dictionary itself would throw.
			List<Achievement> achs = achievements.Keys.ToList();
			foreach (var ach in achs)
			{
				bool out_Unlocked;
				bool got = SteamUserStats.GetAchievement(ach.name, out out_Unlocked);
				if (got)
					achievements[ach] = out_Unlocked;
				else
					LogModule<LogModuleConfigs.Global>.e("SteamUserStats.GetAchievement failed for Achievement {0}! Is it registered in the Steam Partner site?", ach.name);
			}

			List<PlayerStatTag> stat_tags = stats.Keys.ToList();
			foreach (var tag in stat_tags)
			{
                int out_int;
                bool got = SteamUserStats.GetStat(tag.name, out out_int);
				if (got)
					stats[tag] = out_int;
				else
					LogModule<LogModuleConfigs.Global>.e("SteamUserStats.GetStat failed for Stat {0}! Is it registered in the Steam Partner site?", tag.name);
			}
		}

		/// <summary>
		/// Only an invalid-parameter result is acted on; other results for this game are just
		/// logged.
		/// </summary>
		private void UserStatsStored(UserStatsStored_t userStats)
		{
			LogModule<LogModuleConfigs.Global>.i("UserStatsStored_t result is {0}!", userStats.m_eResult);

			if (gameID.m_GameID != userStats.m_nGameID) return;

			// Some values failed validation, so a synthetic successful received callback reloads
			// the cache from Steam's values and drops the rejected local ones.
			if (userStats.m_eResult == EResult.k_EResultInvalidParam)
			{
				LogModule<LogModuleConfigs.Global>.e("StoreStats - some failed to validate!");

				UserStatsReceived_t callback = new UserStatsReceived_t();
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = gameID.m_GameID;
				UserStatsRecieved(callback);
			}
		}

		/// <summary>
		/// Logs store confirmations for this game only.
		/// </summary>
		private void UserAchievementStored(UserAchievementStored_t userAchievement)
		{
			if (gameID.m_GameID != userAchievement.m_nGameID) return;

			string name = userAchievement.m_rgchAchievementName;
			// A maximum progress of zero is logged as a full unlock; otherwise current and maximum
			// progress are logged.
			if (userAchievement.m_nMaxProgress == 0)
				LogModule<LogModuleConfigs.Global>.i("Achievement {0} stored!", name);
			else
				LogModule<LogModuleConfigs.Global>.i("Achievement {0} progress callback, ({1}, {2})",
													 name, userAchievement.m_nCurProgress, userAchievement.m_nMaxProgress);
		}
	}

	/// <summary>
	/// GOG Galaxy backend; needs client ID and secret set in the inspector, otherwise Init fails
	/// and the fallback is used.
	/// </summary>
	class GOGSDK : ILocalCache, ISDKImplementation
	{
        [UnityEngine.SerializeField]
        string clientID;

        [UnityEngine.SerializeField]
        string clientSecret;

		private StatsAndAchievementsStoreHandler storeHandler;
		private StatsAndAchievemensRetrieveHandler retrieveHandler;
		/// <summary>
		/// Static so the retrieve handler can check that callbacks belong to the signed-in user.
		/// </summary>
		private static GalaxyID id;

		/// <summary>
		/// Formats the last Galaxy error, or returns an empty string when there is none.
		/// </summary>
		private static string Error
		{
			get
			{
				IError error = GalaxyInstance.GetError();
				return error != null ? 
					string.Format("Galaxy error {0} of type: {1}. Message: {2}.", error.GetName(), error.GetErrorType(), error.GetMsg())
					: string.Empty;
			}
		}

		public GOGSDK() { }

		/// <summary>
		/// Fails without credentials, when Galaxy init throws, or when the user isn't signed in;
		/// any failure switches Awake to TempSDK.
		/// </summary>
		public bool Init(SDK parent)
		{
            if (String.IsNullOrEmpty(clientID) || String.IsNullOrEmpty(clientSecret))
            {
                return false;
            }

            CreateCache(parent.Achievements);

            try
            {
                GalaxyInstance.Init(clientID, clientSecret); // it throws when client ID is incorrect
            }
            catch (System.Exception e)
			{
                LogModule<LogModuleConfigs.Global>.e(e.Message);
                return false;
			}

			// The user must already be signed in here, because Init makes no sign-in call.
			if (GalaxyInstance.User().SignedIn() == false)
			{
				LogModule<LogModuleConfigs.Global>.e("GOGSDK is not signed in!");
				return false;
			}

			id = GalaxyInstance.User().GetGalaxyID();
			storeHandler = new StatsAndAchievementsStoreHandler();
			// The retrieve handler holds this backend so it can refresh the cache when a retrieve
			// succeeds.
			retrieveHandler = new StatsAndAchievemensRetrieveHandler(this);
			GalaxyInstance.ListenerRegistrar().Register(GalaxyTypeAndFlags.UserStatsAndAchievementsStoreListener, storeHandler);
			GalaxyInstance.ListenerRegistrar().Register(GalaxyTypeAndFlags.UserStatsAndAchievementsRetrieveListener, retrieveHandler);

			return true;
		}

		/// <summary>
		/// Pumps Galaxy so its listeners run, then logs any pending error every frame.
		/// </summary>
		public void Update()
		{
			GalaxyInstance.ProcessData();
			string error = Error;
			if (string.IsNullOrEmpty(error) == false)
				LogModule<LogModuleConfigs.Global>.e(error);
		}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			GalaxyInstance.Stats().SetAchievement(ach.name);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		/// <summary>
		/// Each write sets the value on Galaxy and asks it to store at once.
		/// </summary>
		public void SetStat(PlayerStatTag stat, int value)
		{
            stats[stat] = value;
			GalaxyInstance.Stats().SetStatInt(stat.name, value);
			GalaxyInstance.Stats().StoreStatsAndAchievements();
		}

        public void UpdateStats()
        {
            foreach (var pair in stats)
            {
                GalaxyInstance.Stats().SetStatInt(pair.Key.name, pair.Value);
            }
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }

		/// <summary>
		/// The wiped cache stays at zeros until the requested retrieve completes and the handler
		/// reloads it.
		/// </summary>
		public void ResetStats()
		{
			CreateCache(Instance.Achievements);

			// Asynchronous operations in the exact order
			GalaxyInstance.Stats().ResetStatsAndAchievements();
			GalaxyInstance.Stats().RequestUserStatsAndAchievements();
		}

		public void Destroy()
		{
			GalaxyInstance.Shutdown();
		}

		/// <summary>
		/// Overwrites every cached value and flag with Galaxy's; keys are copied so the
		/// dictionaries can be assigned while looping.
		/// </summary>
		private void UserStatsRecieved()
		{
            foreach (var tag in stats.Keys.ToList())
			{
				stats[tag] = GalaxyInstance.Stats().GetStatInt(tag.name);
			}

			foreach (var ach in achievements.Keys.ToList())
			{
				bool out_Unlocked = false;
				uint out_UnlockTime = 0;
				GalaxyInstance.Stats().GetAchievement(ach.name, ref out_Unlocked, ref out_UnlockTime);
				achievements[ach] = out_Unlocked;
			}
		}

		/// <summary>
		/// Only logs the outcome of store requests.
		/// </summary>
		private class StatsAndAchievementsStoreHandler : IStatsAndAchievementsStoreListener
		{
			private const string msg = "Galaxy stats and achievements store ";

			public StatsAndAchievementsStoreHandler() { }

			public override void OnUserStatsAndAchievementsStoreSuccess()
			{
				LogModule<LogModuleConfigs.Global>.i("Galaxy stats and achievements store stored.");
			}

			public override void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason)
			{
				LogModule<LogModuleConfigs.Global>.e("{0}failed: {1}. Error: {2}.",
					msg, failureReason, Error);
			}
		}

		/// <summary>
		/// Refreshes the backend cache on a successful retrieve for the signed-in user; results for
		/// any other user are only logged.
		/// </summary>
		private class StatsAndAchievemensRetrieveHandler : IUserStatsAndAchievementsRetrieveListener
		{
			private const string msg = "Galaxy stats and achievements retrieve ";

			private readonly GOGSDK sdk;

			public StatsAndAchievemensRetrieveHandler(GOGSDK sdk)
			{
				this.sdk = sdk;
			}

			public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
			{
				if (GOGSDK.id == userID)
				{
					LogModule<LogModuleConfigs.Global>.i("{0}retrieved.", msg);
					sdk.UserStatsRecieved();
				}
				else
					LogModule<LogModuleConfigs.Global>.e("ID does not matched!");
			}

			public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason)
			{
				if (GOGSDK.id == userID)
					LogModule<LogModuleConfigs.Global>.e("{0}failed: {1}. Error: {2}.",
						msg, failureReason, Error);
				else
					LogModule<LogModuleConfigs.Global>.e("ID does not matched!");
			}
		}
	}

	/// <summary>
	/// Saves stats and achievements in PlayerPrefs, keyed by their names.
	/// </summary>
	class LocalSDK : ILocalCache, ISDKImplementation
	{
		public LocalSDK() { }

		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);

            // Names never saved read as 0, so a first run starts with zero stats.
            foreach (var tag in stats.Keys.ToList())
			{
				stats[tag] = PlayerPrefs.GetInt(tag.name);
			}

			foreach (var ach in achievements.Keys.ToList())
			{
				// An achievement counts as unlocked only when 1 was stored under its name.
				achievements[ach] = PlayerPrefs.GetInt(ach.name) == 1;
			}
			return true;
		}

		public void Update() {}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			PlayerPrefs.SetInt(ach.name, 1);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			PlayerPrefs.SetInt(stat.name, value);
		}

		public void UpdateStats()
		{
            stats.ForEach(pair => PlayerPrefs.SetInt((Tag)pair.Key, pair.Value));
		}

		/// <summary>
		/// Deletes each saved key before CreateCache replaces the dictionaries, since it needs the
		/// old keys to know what to delete.
		/// </summary>
		public void ResetStats()
		{
            stats.ForEach(pair => PlayerPrefs.DeleteKey(pair.Key.name));
            achievements.ForEach(pair => PlayerPrefs.DeleteKey(pair.Key.name));
			CreateCache(Instance.Achievements);
		}

		public void Destroy() {}
	}

	/// <summary>
	/// Origin backend: achievements go through Origin, while stats live in a file on disk encrypted
	/// with a repeating-key XOR.
	/// </summary>
	class OriginSDK : ILocalCache, ISDKImplementation
	{
		private Origin.SDK originSDK;

		[UnityEngine.SerializeField]
		private int timeoutMS = 15000;
		[UnityEngine.SerializeField]
		private string securityKey = @"YOUR_ORIGIN_SECURITY_KEY";
		[UnityEngine.SerializeField]
		private string achievementSetID = @"YOUR_ACHIEVEMENT_SET_ID";
		[UnityEngine.SerializeField]
		private string achievementCode = @"YOUR_ACHIEVEMENT_CODE";
		[UnityEngine.SerializeField]
		private string originStats = "origin_stats.csv";
		[UnityEngine.SerializeField]
		private string encryptionKey = @"YOUR_ENCRYPTION_KEY";

		[UnityEngine.SerializeField]
		private string OriginStatsFile { get { return GameSessionControllersAggregator.GetFullSavePath(originStats); } }

		/// <summary>
		/// Read from the live component, so FillOriginIDs must have filled the map before
		/// achievements are granted or queried.
		/// </summary>
		private Dictionary<Achievement, string> OriginIDs { get { return Instance.originIDs; } }

		public OriginSDK() {}

		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);

			try
			{
				ReadOriginStats();
			}
			catch (Exception e)
			{
				LogModule<LogModuleConfigs.Global>.e(e.Message);
				return false;
			}

			originSDK = new Origin.SDK();
			Origin.SDK.StartupInputT input = new Origin.SDK.StartupInputT();
			Origin.SDK.StartupOutputT output = new Origin.SDK.StartupOutputT();
			// Startup must report success before any query or grant; otherwise Init fails and
			// Awake switches to TempSDK.
			Origin.Data.OriginErrorT error = originSDK.Startup(0, securityKey, input, out output);

			bool rv = error == Origin.Data.OriginErrorT.SUCCESS;
			if (!rv)
			{
				LogModule<LogModuleConfigs.Global>.e("OriginSDK initialization failed! {0}", error);
				return rv;
			}

			// Asks for the user's achievement sets; the cached flags stay locked until
			// OnAchievementCallback fills them.
			originSDK.QueryAchievements(originSDK.DefaultUser, originSDK.DefaultPersona, true, new List<string>(), timeoutMS, OnAchievementCallback);
			return rv;
		}

		public void Update()
		{
			originSDK.Update();
		}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		/// <summary>
		/// Grants with progress 1; ResetStats sends 0 through the same overload.
		/// </summary>
		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			SetAchievement(ach, 1);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			WriteOriginStats();
		}

		public void UpdateStats()
		{
		}

		/// <summary>
		/// Wipes the cache, sets every achievement to progress 0 on Origin, then saves the zeroed
		/// stats file.
		/// </summary>
		public void ResetStats()
		{
			CreateCache(Instance.Achievements);
			
			foreach (var pair in achievements)
			{				
				SetAchievement(pair.Key, 0);
			}

			WriteOriginStats();
		}

		/// <summary>
		/// Saves stats before shutdown so the last values persist.
		/// </summary>
		public void Destroy()
		{
			WriteOriginStats();
			originSDK.Shutdown();
		}

		/// <summary>
		/// Looks up the Origin ID, which throws if the achievement has no entry; failures reported
		/// at once and in the callback are logged only.
		/// </summary>
		private void SetAchievement(Achievement ach, int progress)
		{
			Origin.Data.OriginErrorT error
				= originSDK.GrantAchievement(originSDK.DefaultUser, originSDK.DefaultPersona,
				OriginIDs[ach], achievementCode, progress, timeoutMS, (achievement, e) =>
				{
					if (achievement != null)
						LogModule<LogModuleConfigs.Global>.i("Achievement granted {0}, progress {1}. {2}", achievement.Name, achievement.Progress, e);
					else
						LogModule<LogModuleConfigs.Global>.e("Achievement granted {0}", e);
				});

			if (error != Origin.Data.OriginErrorT.SUCCESS)
				LogModule<LogModuleConfigs.Global>.e(error);
		}

		/// <summary>
		/// Only the set named achievementSetID is applied; any progress above zero marks an
		/// achievement unlocked.
		/// </summary>
		private void OnAchievementCallback(Origin.Data.AchievementSetsT achSets, Origin.Data.OriginErrorT error)
		{
			if (error != Origin.Data.OriginErrorT.SUCCESS)
			{
				LogModule<LogModuleConfigs.Global>.e(error);
				return;
			}

			foreach (var set in achSets.AchievementSet)
			{
				if (set.Name == achievementSetID)
				{
					foreach (var achT in set.Achievement)
					{
						// Single throws when an Origin achievement has no mapping or several
						// mappings, which aborts the rest of the update.
						var id = OriginIDs.Single(pair => pair.Value == achT.Id);
						var ach = achievements.Single(pair => pair.Key == id.Key);
						achievements[ach.Key] = achT.Progress > 0;
					}
				}
			}
		}

		/// <summary>
		/// A missing file leaves all stats at zero; otherwise each "name;value" line overwrites one
		/// stat. A bad line throws, which makes Init fail.
		/// </summary>
		private void ReadOriginStats()
		{
			if (!File.Exists(OriginStatsFile))
				return;

			byte[] bytes = File.ReadAllBytes(OriginStatsFile);
			string text = Decrypt(bytes, encryptionKey);

			// Blank lines are dropped; lines are split on the platform newline written by
			// AppendLine.
			string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines)
			{
				string[] columns = line.Split(';');
				string name = columns[0], value = columns[1];
				var stat = stats.Single(pair => pair.Key.name == name);
				stats[stat.Key] = Convert.ToInt32(value);
			}
		}

		/// <summary>
		/// Rewrites the whole file from the cache as "name;value" lines; write errors are logged
		/// and the cache is left as is.
		/// </summary>
		private void WriteOriginStats(bool atExit = false)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var pair in stats)
			{
				string line = string.Format("{0};{1}", pair.Key.name, pair.Value);
				sb.AppendLine(line);
			}
			try
			{
				File.WriteAllBytes(OriginStatsFile, Encrypt(sb.ToString(), encryptionKey));
			}
			catch (Exception e)
			{
				LogModule<LogModuleConfigs.Global>.e("WriteOriginStats failed because of " + e.Message);
			}
		}

		/// <summary>
		/// Text is XORed and then turned into bytes with the platform default encoding; Decrypt
		/// reverses the steps with the same encoding.
		/// </summary>
		private byte[] Encrypt(string text, string key)
		{
			return Encoding.Default.GetBytes(EncryptOrDecrypt(text, key));
		}

		private string Decrypt(byte[] bytes, string key)
		{
			return EncryptOrDecrypt(Encoding.Default.GetString(bytes), key);
		}

		/// <summary>
		/// XOR is its own inverse, so one method both encrypts and decrypts.
		/// </summary>
		private string EncryptOrDecrypt(string text, string key)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				// The key repeats over the text: with a 3-character key, character 5 is XORed with
				// key character 2, since 5 % 3 = 2.
				sb.Append((char)(text[i] ^ key[i % key.Length]));
			}
			return sb.ToString();
		}
	}
}
