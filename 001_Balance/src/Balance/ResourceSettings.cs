/*
 * Collects asset references for UI windows, tutorial helpers, world prefabs and per-tag icons,
 * grouped into nested serializable sections. Lookups by tag search the configured arrays. Every
 * task icon query goes through GetTaskIconResource, which falls back to the first entry and logs
 * an error when a tag is missing. Item-kind lookups log an error and return null instead, and
 * stat-icon lookups choose between a warning and an alert sprite. TaskIcon also builds
 * AnimatedTexture values from a sprite's texture plus a frame rate for animated and epic icons.
 */
using System;
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Balance
{
	public class ResourceSettings : BalanceObject<ResourceSettings>
	{
		/// <summary>
		/// The first two members are plain fields; the rest are properties with private setters, so
		/// outside code can read but not reassign them.
		/// </summary>
		[Serializable]
		public class Windows
		{
			public AssetRef<WindowYesNo> windowYesNo;

			public AssetRef<QuestChoiseWindow> questChoiseWindow;

			public AssetRef<InGameMenuUI> InGameMenu { get; private set; }

			public AssetRef<ExchangeUI> ExchangePrefab { get; private set; }

			public AssetRef<CommonInventory> InventoryPrefab { get; private set; }

			public AssetRef<GridLayoutGroup> IntercomButtons { get; private set; }

			public AssetRef<GameObject> RecipePrefab { get; private set; }

			public AssetRef<ToolsWindow> ToolsWindowPrefab { get; private set; }

			public AssetRef<MapWindow> MapPrefab { get; private set; }

			public AssetRef<BioWindow> BioWindowPrefab { get; private set; }
		}

		[Serializable]
		public class Tutorials
		{
			public AssetRef<GameObject> arrowPrefab;

			public AssetRef<GameObject> inputBlocker;

			public AssetRef<CutSceneControl> cutSceneControlPrefab;

			public AssetRef<PersonageSayControl> personageSayControlPrefab;

			public AssetRef<GameObject> skipTutorsArrowPrefab;

			public AssetRef<GameObject> glowPrefab;

			public float waitBeforeRacastCheckTime = 10f;
		}

		[Serializable]
		public class Prefabs
		{
			public AssetRef<GameObject> doorWayView;

			public AssetRef<GameObject> windowWayView;

			public AssetRef<TaskLocator> taskLocator;

			public AssetRef<TaskLocatorButton> taskLocatorButton;

			public AssetRef<TaskLocatorButton> taskLocatorButtonAnimated;

			public AssetRef<Texture> UnknownEquipmentToolAnimated { get; private set; }

			public AssetRef<TaskRequirementUI> TaskRequirmentPrefab { get; private set; }

			public AssetRef<GameObject> InFrameText { get; private set; }

			public AssetRef<GameObject> InFrameTextBig { get; private set; }

			public AssetRef<DialogTooltip> DialogTooltip { get; private set; }

			public AssetRef<DialogTooltipIcon> DialogTooltipInterface { get; private set; }

			public AssetRef<QTEDialogWindow> QTEDialogWindow { get; private set; }

			public AssetRef<QTECoinWindow> QTECoinWindow { get; private set; }

			public AssetRef<GlobalTextTooltip> GlobalTooltip { get; private set; }

			public AssetRef<FindLootTooltip> FindLootTooltip { get; private set; }

			public AssetRef<FindLootTooltip> CharacterTooltip { get; private set; }

			public AssetRef<TutorialTooltip> TutorialTooltip { get; private set; }

			public AssetRef<ItemImage> ItemImagePrefab { get; private set; }

			public AssetRef<GameObject> ImagePlaceInInventoryPrefab { get; private set; }

			public AssetRef<Button> HeroButton { get; private set; }

			public AssetRef<GameObject> AudioSource3D { get; private set; }

			public AssetRef<PropsLabel> PropsLabelPrefab { get; private set; }

			public AssetRef<Altar> AltarPrefab { get; private set; }

			public AssetRef<DamageIcon> DamageIcon { get; private set; }

			public AssetRef<GameObject> ZoneTransitionBlizzard { get; private set; }
		}

		[Serializable]
		public class StatIcon
		{
			public StatType type;

			public AssetRef<Sprite> iconWarning;

			public AssetRef<Sprite> iconAlert;
		}

		[Serializable]
		public class ItemKindSettings
		{
			public ItemKindTag tag;

			public AssetRef<Sprite> background;
		}

		[Serializable]
		public class TaskIcon
		{
			/// <summary>
			/// Read by the InspectorShowIf on epicFramesPerSecond, so the epic frame rate appears
			/// in the inspector only once an epic sprite reference with an asset is assigned.
			/// </summary>
			private bool hasEpicIcon
			{
				get
				{
					return this.epicIcon != null && this.epicIcon.asset != null;
				}
			}

			/// <summary>
			/// Builds a new AnimatedTexture from the epic sprite's texture and epicFramesPerSecond
			/// on every read. It returns null when the AssetRef's own truth conversion fails; that
			/// test is separate from hasEpicIcon.
			/// </summary>
			public AnimatedTexture EpicIcon
			{
				get
				{
					AnimatedTexture result;
					if (this.epicIcon)
					{
						result = new AnimatedTexture
						{
							texture = this.epicIcon.asset.texture,
							framesPerSecond = this.epicFramesPerSecond
						};
					}
					else
					{
						result = null;
					}
					return result;
				}
			}

			public TaskIconTag tag;

			public bool animatedIcon;

			public AssetRef<Sprite> icon;

			public AssetRef<Sprite> invertedIcon;

			public AssetRef<Sprite> disabledIcon;

			public AssetRef<Sprite> epicIcon;

			/// <summary>
			/// Shown only while animatedIcon is set, which is also the only case in which
			/// GetAnimatedButton reads it.
			/// </summary>
			[InspectorShowIf("animatedIcon", new object[0])]
			public float framesPerSecond = 16f;

			[InspectorShowIf("hasEpicIcon", new object[0])]
			public float epicFramesPerSecond = 16f;
		}

		public AssetRef<World> worldPrefab;

		public Windows windows;

		public Tutorials tutorials;

		public Prefabs prefabs;

		/// <summary>
		/// icons, taskIcons and itemKindIcons are searched with Find on their type or tag field by
		/// the lookup methods below.
		/// </summary>
		[SerializeField]
		protected StatIcon[] icons;

		[SerializeField]
		protected TaskIcon[] taskIcons;

		[SerializeField]
		protected ItemKindSettings[] itemKindIcons;

		public AssetRef<Sprite> characterDeathIcon;

		public AssetRef<Sprite> unknownEquipmentIcon;

		/// <summary>
		/// Returns an AnimatedTexture made from the regular icon sprite's texture when the resolved
		/// entry has animatedIcon set, otherwise null. For example, an entry with framesPerSecond
		/// 12 yields that texture at 12. An unknown tag is first resolved to the first taskIcons
		/// entry.
		/// </summary>
		public AnimatedTexture GetAnimatedButton(TaskIconTag tag)
		{
			ResourceSettings.TaskIcon taskIconResource = this.GetTaskIconResource(tag);
			AnimatedTexture result;
			if (taskIconResource.animatedIcon)
			{
				result = new AnimatedTexture
				{
					texture = taskIconResource.icon.asset.texture,
					framesPerSecond = taskIconResource.framesPerSecond
				};
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Returns the background of the entry whose tag equals the argument. With no match it logs
		/// an error naming the tag and returns null, so callers must handle null.
		/// </summary>
		public Sprite GetItemKindIcon(ItemKindTag tag)
		{
			ResourceSettings.ItemKindSettings itemKindSettings = this.itemKindIcons.Find((ResourceSettings.ItemKindSettings i) => i.tag == tag);
			// The AssetRef is returned where a Sprite is expected, so it is converted on return.
			if (itemKindSettings == null)
			{
				LogModule<LogModuleConfigs.Global>.e("Can't find item kind for {0} tag.", new object[]
				{
					tag.name
				});
				return null;
			}
			return itemKindSettings.background;
		}

		/// <summary>
		/// GetTaskIcon, GetTaskInvertedIcon and GetTaskDisabledIcon all share GetTaskIconResource,
		/// so an unknown tag yields the first entry's sprite rather than null.
		/// </summary>
		public Sprite GetTaskIcon(TaskIconTag tag)
		{
			ResourceSettings.TaskIcon taskIconResource = this.GetTaskIconResource(tag);
			return taskIconResource.icon;
		}

		public Sprite GetTaskInvertedIcon(TaskIconTag tag)
		{
			ResourceSettings.TaskIcon taskIconResource = this.GetTaskIconResource(tag);
			return taskIconResource.invertedIcon;
		}

		public Sprite GetTaskDisabledIcon(TaskIconTag tag)
		{
			ResourceSettings.TaskIcon taskIconResource = this.GetTaskIconResource(tag);
			return taskIconResource.disabledIcon;
		}

		/// <summary>
		/// Delegates to TaskIcon.EpicIcon, so the result is null when the resolved entry has no
		/// epic sprite reference.
		/// </summary>
		public AnimatedTexture GetTaskEpicIcon(TaskIconTag tag)
		{
			ResourceSettings.TaskIcon taskIconResource = this.GetTaskIconResource(tag);
			return taskIconResource.EpicIcon;
		}

		/// <summary>
		/// Resolves the taskIcons entry whose tag matches. taskIcons must contain at least one
		/// entry, because a miss falls back to index 0, which throws IndexOutOfRangeException on an
		/// empty array.
		/// </summary>
		public ResourceSettings.TaskIcon GetTaskIconResource(TaskIconTag tag)
		{
			ResourceSettings.TaskIcon taskIcon = this.taskIcons.Find((ResourceSettings.TaskIcon x) => x.tag == tag);
			if (taskIcon == null)
			{
				// Because of this fallback, callers receive a non-null entry whenever the first
				// element itself is set.
				taskIcon = this.taskIcons[0];
				LogModule<LogModuleConfigs.Global>.e("TaskIcon for tag {0} does not exist! First icon used.", new object[]
				{
					tag.name
				});
			}
			return taskIcon;
		}

		/// <summary>
		/// Picks iconAlert when allert is true and iconWarning otherwise, which is the default.
		/// Every StatType passed in needs an entry in icons, since the Find result is dereferenced
		/// directly.
		/// </summary>
		public Sprite GetStatIcon(StatType type, bool allert = false)
		{
			ResourceSettings.StatIcon statIcon = this.icons.Find((ResourceSettings.StatIcon x) => x.type == type);
			return (!allert) ? statIcon.iconWarning : statIcon.iconAlert;
		}
	}
}
