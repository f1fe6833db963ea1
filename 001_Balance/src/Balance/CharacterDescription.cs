/*
 * Defines the static data for one character type, plus small serializable records for start items
 * and per-room step sounds. Display text comes from localization keys built from the asset name.
 * Speeds and cooling rate are computed on each read from the base stat preset and per-description
 * CharacterStatValue overrides. CreateStats builds a new Stats for an entity by copying the three
 * attribute levels and creating one Stat for each base entry, then for each personal entry.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [System.Serializable]
    public class ItemInstanceDescription
    {
        public Item item;
        public int amount;
    }

    [System.Serializable]
    public class RoomStepSound
    {
        public string roomTag;
        public SoundConfig soundsLeft = new SoundConfig();
        public SoundConfig soundsRight = new SoundConfig();
    }

    public class CharacterDescription : BalanceObject<CharacterDescription>, IViewable
    {
        public bool isWomen;

        public WalkSoundsConfig walkSoundsConfig;

        public ToolWeapon toolWeapon;

        public Accessory accessory;

        public AssetRef<Sprite> icon;

        public AssetRef<Sprite> lockedIcon;

        public AssetRef<Sprite> fullLengthIcon;
        public AssetRef<Sprite> fullLengthIconLight;
        public AssetRef<Sprite> madnessIcon;

        public JacketConfig jacketConfig;

        public AssetRef<GameObject> model;
        public AssetRef<GameObject> chemicalProtection;

        public EffectApplierSettings effectManagerSettings;

        public int inventoryCapacity = 20;

        public string Caption
        {
            // Caption and Description look up name + "_caption" and name + "_description", so an
            // asset named X uses X_caption and X_description.
            get { return LC.T(name + "_caption"); }
        }

        public string Description
        {
            get { return LC.T(name + "_description"); }
        }

        public string FullDescription
        {
            get
            {
                var capiton = Caption;
                var description = Description;
                // When the localized description is null or empty, only the caption is returned.
                // Otherwise caption and description are joined with the platform newline.
                if (string.IsNullOrEmpty(description))
                    return capiton;
                return capiton + System.Environment.NewLine + description;
            }
        }

        public Sprite Icon
        {
            get { return icon.asset; }
        }

        public bool IsHero
        {
            // True only when a prefab reference exists and its asset is a Hero. The inspector uses
            // it to show UnlockAchievement or Behaviour.
            get { return Prefab != null && Prefab.asset is Hero; }
        }

        [InspectorHideIf("IsHero")]
        public NPCBehaviour Behaviour { get; private set; }

        [InspectorShowIf("IsHero")]
        public Achievement UnlockAchievement { get; private set; }


        /// <summary>
        /// Each attribute is limited to 1–3 in the inspector and is copied into Stats by
        /// CreateStats.
        /// </summary>
        [InspectorRange(1, 3)]
        public int Srtength = 1;

        [InspectorRange(1, 3)]
        public int Accuracy = 1;

        [InspectorRange(1, 3)]
        public int Intelligence = 1;

        public AssetRef<RuntimeAnimatorController> animatorController { get; private set; }

        public StatPreset baseStats { get; private set; }
        public Perk[] perks { get; private set; }

        public ItemInstanceDescription[] startItems { get; private set; }
        public ICharacterModifyAction[] startEffects { get; private set; }

        public float WalkAnimSyncRate { get; private set; }
        public float RunAnimSyncRate { get; private set; }

        public CharacterStatValue WalkSpeedValue { get; set; }
        public CharacterStatValue RunSpeedValue { get; set; }
        public CharacterStatValue CoolingRateValue { get; set; }

        public float WalkSpeed
        {
            // The speed values are recomputed on every read from the preset stat and its override,
            // whose public setters let the override change at run time and take effect on the next
            // read.
            get { return baseStats.WalkSpeed.Value(WalkSpeedValue); }
        }

        public float RunSpeed
        {
            get { return baseStats.RunSpeed.Value(RunSpeedValue); }
        }

        public float CoolingRate
        {
            get { return baseStats.CoolingRate.Value(CoolingRateValue); }
        }

        public float AccelerationRate
        {
            get; set;
        }

        public float Temperature { get; private set; }
        public int MaxMadnessCount { get; private set; }

        public AssetRef<Character> Prefab { get; private set; }

        public Outerwear ActiveOuterwear { get; private set; }

        public OuterwearSettings Outerwear { get; private set; }

        public Dictionary<CharacterState.StateType, CharStateConfig> StateDesc { get; private set; }

        public Stat[] personalStats { get; private set; }

        public Task[] StartTasks { get; private set; }

        public Dictionary<Item, double> DurabilityMultipliers { get; private set; }

        public Dictionary<Item, ItemMultiplier> ItemMultipliers { get; private set; }

        /// <summary>
        /// Pairs a probability, limited to 0–1 in the inspector, with a multiplier for one item in
        /// ItemMultipliers.
        /// </summary>
        public struct ItemMultiplier
        {
            [InspectorRange(0, 1)]
            public float probability;
            public float multiplier;
        }

        public Stats CreateStats(CharacterEntity entity)
        {
            var result = new Stats();

            result.Srtength = Srtength;
            result.Accuracy = Accuracy;
            result.Intelligence = Intelligence;

            // Personal stats are written after base stats, so a personal entry of the same type
            // replaces the base one. Each entity gets its own new Stat objects.
            foreach (var stat in baseStats.stats)
                result[stat.type] = new Stat(stat, entity);

            foreach (var stat in personalStats)
                result[stat.type] = new Stat(stat, entity);

            return result;
        }
    }
}
