/*
 * Stores the allowed string names for each tag category as serialized arrays and returns the array
 * that matches a tag's runtime type. GetTags tests the tag against fourteen types in sequence and
 * returns null when none match, including for a null tag. Three properties expose the room,
 * building and animation arrays directly.
 */
using UnityEngine;

namespace Balance
{
	public class TagSettings : BalanceObject<TagSettings>
	{
		/// <summary>
		/// Returns the stored array itself, not a copy, so writes through it change the settings
		/// for every caller.
		/// </summary>
		public string[] RoomTags
		{
			get
			{
				return this.roomTags;
			}
		}

		public string[] BuildingTags
		{
			get
			{
				return this.buildingTags;
			}
		}

		public string[] TaskAnimationTypes
		{
			get
			{
				return this.animationTypes;
			}
		}

		/// <summary>
		/// The first matching is-test wins. If one listed type derives from another listed later,
		/// the earlier branch decides, so place more specific types above their bases when adding
		/// categories. CharacterInteractionAnimationsType and TaskAnimationTypes both resolve to
		/// animationTypes.
		/// </summary>
		public string[] GetTags(Tag tag)
		{
			if (tag is RoomTag)
			{
				return this.roomTags;
			}
			if (tag is BuildingTag)
			{
				return this.buildingTags;
			}
			if (tag is FurnitureTag)
			{
				return this.furnitureTags;
			}
			if (tag is ItemTag)
			{
				return this.itemTags;
			}
			if (tag is ItemKindTag)
			{
				return this.itemKindTags;
			}
			if (tag is RandomTag)
			{
				return this.randomTags;
			}
			if (tag is EffectTag)
			{
				return this.effectTags;
			}
			if (tag is CharacterInteractionAnimationsType)
			{
				return this.animationTypes;
			}
			if (tag is CharacterChangePoseAnimations)
			{
				return this.characterChangePoseAnimations;
			}
			if (tag is CharacterEquipDisarmToolAnimations)
			{
				return this.characterEquipDisarmToolAnimations;
			}
			if (tag is CharacterPutTakeFlashlightAnimations)
			{
				return this.characterPutTakeFlashlightAnimations;
			}
			if (tag is TaskTag)
			{
				return this.taskTags;
			}
			if (tag is TaskIconTag)
			{
				return this.taskIconTags;
			}
			if (tag is PlayerStatTag)
			{
				return this.playerStatTags;
			}
			return null;
		}

		[SerializeField]
		private string[] roomTags;

		[SerializeField]
		private string[] buildingTags;

		[SerializeField]
		private string[] furnitureTags;

		[SerializeField]
		private string[] itemTags;

		[SerializeField]
		private string[] effectTags;

		[SerializeField]
		private string[] animationTypes;

		[SerializeField]
		private string[] characterChangePoseAnimations;

		[SerializeField]
		private string[] characterEquipDisarmToolAnimations;

		[SerializeField]
		private string[] characterPutTakeFlashlightAnimations;

		[SerializeField]
		private string[] taskTags;

		[SerializeField]
		private string[] taskIconTags;

		[SerializeField]
		private string[] playerStatTags;

		[SerializeField]
		private string[] itemKindTags;

		[SerializeField]
		private string[] randomTags;
	}
}
