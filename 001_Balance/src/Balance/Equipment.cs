using System.Collections.Generic;
using FullInspector;

namespace Balance
{
    /// <summary>
    /// Item that creates a scene object when equipped on a character.
    /// </summary>
    public abstract class Equipment : Item
    {
		public bool EquipItemAnimationRequire { get; private set; }

		/// <summary>
		/// The animation pair is shown only when an equip animation is required.
		/// </summary>
		[InspectorShowIf("EquipItemAnimationRequire")]
		public KeyValuePair<CharacterEquipDisarmToolAnimations,CharacterEquipDisarmToolAnimations> EquipDisarmPair { get; private set; }

		public abstract EquipmentObject CreateEquipmentObj(Character character);

        /// <summary>
        ///     Returns name of target which this equipment should be put to.
        ///     FCA Bone.
        /// </summary>
        public abstract string GetTargetName();
    }
}
