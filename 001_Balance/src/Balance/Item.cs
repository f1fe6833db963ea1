/*
 * Configured data for one kind of item: icons and tooltip overrides, the character actions run
 * when it is got, used, locked, unlocked or breaks, durability settings, tags and kind. Caption
 * and description are localized from keys built from the object's name.
 */
using FullInspector;
using System;
using UnityEngine;

namespace Balance
{
    public class Item : BalanceObject<Item>, IViewable
    {
        public bool CustomBrokenIcon { get; private set; }

        [InspectorShowIf("CustomBrokenIcon")]
        public AssetRef<Sprite> BrokenIcon { get; private set; }

        public bool CustomBrokenTooltip { get; private set; }

        [InspectorShowIf("CustomBrokenTooltip")]
        public string BrokenTooltip { get; private set; }

        public ICharacterModifyAction getAction { get; private set; }

        public ICharacterModifyAction useAction { get; private set; }

        public ICharacterModifyAction lockAction { get; private set; }

        public ICharacterModifyAction unlockAction { get; private set; }

        public ICharacterModifyAction OnBreakEquipment { get; private set; }

        public Task UseTask { get; private set; }

        public CommonProps ModelPrefab { get; private set; }


		[SerializeField]
		ItemTag[] tags;

		/// <summary>
		/// Starting durability that a new ItemInstance copies.
		/// </summary>
		public double durability;

		/// <summary>
		/// Upper bound for ItemInstance.Durability and the level below which NeedRepair is true.
		/// </summary>
		public double maxDurability = 100;

		public double durabilityConsumption = 1;

		public ItemKindTag kind;

		[SerializeField] AssetRef<Sprite> icon;
    
        /// <summary>
        /// For an item named rope the keys are rope_caption and rope_description.
        /// </summary>
        public string Caption { get { return LC.T(name + "_caption"); } }
        public string Description { get { return LC.T(name + "_description"); } }
        public string FullDescription
        {
            get
            {
                var title = Caption;
                var desc = Description;
                // An empty description gives the caption alone; otherwise caption and description
                // are joined by a newline.
                return string.IsNullOrEmpty(desc) ? title :
                    (title + Environment.NewLine + desc);
            }
        }

        public Sprite Icon { get { return icon; } }
    }
}
