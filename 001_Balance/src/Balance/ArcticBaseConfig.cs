/*
 * Holds the arctic base generation settings and picks the zone list to generate. It chooses Common
 * zones in a rotation stored in PlayerPrefs. ChooseCommonZoneIndex returns an index among Common
 * zones only, the same indexing that GetZoneList applies to a ZoneIndex of type Common. It also
 * converts between grid and world space using GridCellSize.
 */
namespace Balance
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DungeonArchitect;
	using FullInspector;
	using UnityEngine;
	using Log = LogModule<LogModuleConfigs.Global>;

	public class ArcticBaseConfig : BalanceObject<ArcticBaseConfig>, IDungeonConfig
	{
		[SerializeField]
		uint seed;
		[SerializeField]
		SeedList seeds;
		public int GridCount = 3;		
		public int maxBuildingsPerZone = 20;
		[NonSerialized, HideInInspector]
		public ZoneIndex SelectedZone;
		public GenerationConfig generationSettings;
	
		[Serializable]
		public enum ExternalColliders
		{
			none,
			disable,
			destroy
		}

		[Serializable]
		public class GenerationConfig
		{
			public int AddSecondOutsideDoorIfRooms = 7;
			public int buildingShapeAttempts = 100;
			public int generatedRoomsAttempts = 10;
			public int differentPropsInsertionAttempts = 100;
			public int zoneExtrude = 10;
			public int tilesFromWallCorner = 1;
			public float distanceBetweenWindows = 1;
			public float distanceBetweenLanterns = 1;
			public float fromWallOffset = 0.05f;
			public float additionalFromWallOffset = 0.001f;
			public bool fillOnlyPropForLoot = false;
			public Vector2 aroundDoorRect = new Vector2(1, 2);
			[InspectorRange(0, 1)]
			public float windowProbability;
			[InspectorRange(0, 1)]
			public float lanternProbability;
			public ExternalColliders externalColliders = ExternalColliders.none;

		}
		public CharactersPreset characters;

		[Serializable]
		public class TemperatureSettings
		{
			public float EnvironmentTemperature { get; private set; }
			public float OutsideCoolingRateMutiplier { get; private set; }
			public float InsideCoolingRateMutiplier { get; private set; }
			public float PassHeatNeighborCoeff { get; private set; }
			public float PassHeatInBuildingCoeff { get; private set; }
		}

		[Serializable]
		public class RoomIndoorConfig
		{
			public int AttempsCount { get; private set; }
			public int AdditionalPropsAttempts { get; private set; }
		}

		public TemperatureSettings Temperature;
		public IPositionSelector startPosition;

		#region generated properties

		public RoomIndoorConfig IndoorConfig { get; private set; }

		public uint Seed
		{
			get
			{
				// The tutorial seed takes precedence over both the seed list and the stored seed.
				if (MainMenuScene.TutorialSelected)
					return Tutorial.Seed;

				if (seeds == null || seeds.Seeds == null || seeds.Seeds.Count == 0)
					return seed;
				// Each read picks again, so two reads of Seed can return different seeds.
				return seeds.Seeds.RandomChoice();
			}
			set
			{
				seed = value;
			}
		}


		public bool Mode2D { get; set; }

		public float GridCellSize { get; private set; }

		public AnomalyScaleSettings AnomalySettings { get; private set; }

		public RandomSettings RandomSettings { get; private set; }

		public ICharacterModifyAction AdditionalLootAction { get; private set; }

		#endregion

		[SerializeField] protected List<ZoneList> Zones;

		public int GetCommonZoneCount()
		{
			return Zones.Count(z => z.Type == ZoneListType.Common);
		}

		public ZoneList GetZoneList()
		{
			// SelectedZone is consumed here and reset to null, so each selection applies to one
			// generation only. A later call without a new selection logs a warning and falls back
			// to the last Common zone, as the default index -1 wraps to it.
			var zone = SelectedZone;
			SelectedZone = null;
			if (zone == null)
			{
				Log.w("Not set SelectedZone");
				zone = new ZoneIndex();
			}

			if(zone.type == ZoneListType.Tutorial)
				return Tutorial.Zones;

			var zones = Zones.FindAll(z => z.Type == zone.type);
			// The double modulo wraps any index into range. With 3 zones, index 4 gives (4%3+3)%3
			// = 1, and index -1 gives (-1+3)%3 = 2.
			return zones[(zone.index % zones.Count + zones.Count) % zones.Count];
		}

		public int ChooseCommonZoneIndex(System.Random rnd)
		{
			var commons = Zones.FindAll(z => z.Type == ZoneListType.Common);
			var choosenBases = new List<string>();

			if (PlayerPrefs.HasKey("ChoosenBases"))
			{
				var str = PlayerPrefs.GetString("ChoosenBases");
				// History is a semicolon-joined list of zone names; empty entries and duplicates
				// are dropped.
				choosenBases = str.Split(';').Where(b => !b.IsEmpty()).Distinct().ToList();
				GenLog.List("OldChoosenBases", choosenBases);
			}

			var commonsBufName = commons.Distinct().ToList();
			// Zones already chosen are excluded until every distinct Common zone has been picked
			// once. Then the history is cleared and all zones become eligible again. With zones A,
			// B and C and history "A;B;", only C can be chosen. The next call sees 3 names out of
			// 3, clears the history, and starts a new round.
			if (choosenBases.Count < commonsBufName.Count)
				commonsBufName = commonsBufName.Where(z => !choosenBases.Contains(z.name)).ToList();
			else
			{
				choosenBases.Clear();
				GenLog.Event("Clear OldChoosenBases");
			}

			var choosen = commonsBufName.RandomChoice(rnd);
			choosenBases.Add(choosen.name);

			var choosenBasesStr = string.Empty;
			choosenBases.ForEach(b => choosenBasesStr += b + ";");
			PlayerPrefs.SetString("ChoosenBases", choosenBasesStr);
			GenLog.Event("ChoosenBase: {0}", choosen.name);

			// The index is taken from the Common-only list, not from Zones.
			return commons.FindIndex(z => z == choosen);
		}

		public TutorialConfig Tutorial { get; private set; }

		public Vector3 ToWorld(Vector2 v, float y = 0)
		{
			// Grid x and y map to world x and z. The height y is also multiplied by the cell size.
			// With v = (2,3) and a cell size of 4, the result is (8,0,12).
			return new Vector3(v.x, y, v.y) * GridCellSize;
		}

		public Vector2 ToGrid(Vector3 world)
		{
			return new Vector2(world.x, world.z) / GridCellSize;
		}

		public Vector2Int ToGridInt(Vector3 world)
		{
			// The cast truncates each axis toward zero, so -0.5 becomes 0, not -1.
			return (Vector2Int)ToGrid(world);
		}

		public class ZoneIndex
		{
			public ZoneListType type = ZoneListType.Common;
			/// <summary>
			/// With these defaults, GetZoneList resolves to the last Common zone.
			/// </summary>
			public int index = -1;
		}
	}
}
