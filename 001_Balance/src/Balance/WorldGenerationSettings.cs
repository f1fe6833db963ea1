/*
 * Top-level balance data for world generation. It holds story lists, a retry flag, and nested
 * sections for editor diagnostics, doors, wall lights and walls, plus prefab references and config
 * objects. Nested values are mostly auto properties with private setters, so outside code reads
 * them but cannot assign them.
 */
using System;
using FullInspector;
using UnityEngine;

namespace Balance
{
	public class WorldGenerationSettings : BalanceObject<WorldGenerationSettings>
	{
		/// <summary>
		/// The version numbers are plain fields: versionFeature defaults to 1 and the other two to
		/// 0. The remaining members are boolean switches for test generation, visualization and
		/// logging, all false unless set in the asset.
		/// </summary>
		[Serializable]
		public class EditorSettings
		{
			public int versionMajor;

			public int versionBugfix;

			public int versionFeature = 1;

			public bool hideInteractionPoints { get; private set; }

			public bool testGeneration { get; private set; }

			public bool visualizeAttempts { get; private set; }

			public bool leavePropInspection { get; private set; }

			public bool logCharacterMoving { get; private set; }

			public bool logCharacterAgent { get; private set; }

			public bool logDoorPriority { get; private set; }

			public bool logMuteSounds { get; private set; }

			public bool logHeroCoolPosToDie { get; private set; }

			public bool tryPathsFallback { get; private set; }

			public bool logRandomController { get; private set; }
		}

		[Serializable]
		public class DoorSettings
		{
			public float DistanceToOpen { get; private set; }

			public float DirectionToOpen { get; private set; }

			public float HintTime { get; private set; }

			public AssetRef<GameObject> DoorPlane { get; private set; }
		}

		/// <summary>
		/// InsideProbability is limited to 0..1 in the inspector; the other members are integer
		/// counts and one float distance.
		/// </summary>
		[Serializable]
		public class WallLightSettings
		{
			[InspectorRange(0f, 1f)]
			[InspectorTooltip("Вероятность того, что на конкретный тайл будет установлена лампа.")]
			public float InsideProbability { get; private set; }

			[InspectorTooltip("Одна лампочка устанавливается на это число тайлов. Из этого вытекает максимальное число лампочек в комнате.")]
			public int OneLampPerTiles { get; private set; }

			[InspectorTooltip("Если лампочка находится ближе чем это значение к какой- нибудь другой лампочке в комнате, она не будет установлена.")]
			public float DistanceBetweenLamps { get; private set; }

			[InspectorTooltip("Максимальное количество различных типов(цветов) источников в здании")]
			public int MaxLightTypesInBuilding { get; private set; }

			[InspectorTooltip("Максимальное количество источников света в комнате")]
			public int MaxLightInRoom { get; private set; }

			[InspectorTooltip("Максимальное количество источников на одной стене")]
			public int MaxLightPerWall { get; private set; }

			[InspectorTooltip("Максимальное количество источников на одной стене")]
			public int MaxLightInBuilding { get; private set; }
		}

		[Serializable]
		public class WallSettings
		{
			public GridAnchor roofShowAnchor;

			public float WindowProbability { get; private set; }
		}

		/// <summary>
		/// story and migrationStory are separate StoryList assets, each with its own quests and
		/// events.
		/// </summary>
		public StoryList story;

		public StoryList migrationStory;

		/// <summary>
		/// Plain flag, false unless set in the asset.
		/// </summary>
		public bool generateAgainIfFailed;

		public WorldGenerationSettings.DoorSettings Door { get; private set; }

		public WorldGenerationSettings.EditorSettings Editor { get; private set; }

		public WorldGenerationSettings.WallLightSettings Light { get; private set; }

		public WorldGenerationSettings.WallSettings Wall { get; private set; }

		public AssetRef<AnomalyLights> AnomalyLightsPrefab { get; private set; }

		public AssetRef<HeroDestinationMarker> CharacterTarget { get; private set; }

		/// <summary>
		/// DefaultOuterwear, ArcticBaseConfig and MadnessManager hold config objects directly
		/// rather than through AssetRef wrappers.
		/// </summary>
		public Outerwear DefaultOuterwear { get; private set; }

		public ArcticBaseConfig ArcticBaseConfig { get; private set; }

		public MadnessManagerConfig MadnessManager { get; private set; }

		public float aroundVisibleDistance { get; private set; }
	}
}
