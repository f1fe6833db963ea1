/*
 * Describes one character effect as balance data. This covers stacking, substitution and
 * apply-on-dead flags, additive value limits, restrictions, a lifetime getter, display data, and
 * the actions tied to hero selection, applying, before, periodically and after. The effect also
 * acts as a restriction: IsRestrict is true when any configured restriction rejects the incoming
 * effect. GetLifeTime returns the lifetime getter's Create result on each call.
 */
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName(null)]
    public class Effect : BalanceObject<Effect>, IActionContainer, IEffectRestriction, IViewable
    {
        public bool canApplyOnDead;
        public bool dontSubstituteTheSame;
        public bool canStack;

        /// <summary>
        /// Adding the effect again to a character that has it raises the instance's value by one
        /// when isAdditive, up to valueMax, which is reached only with valueMaxIncludes.
        /// </summary>
        public bool isAdditive;
        public int valueMax = 1;
        public bool valueMaxIncludes = true;

        [SerializeField]
        private IEffectRestriction[] effectsRestrictions;

        [SerializeField]
        private ILifeTimeGetter lifeTime;

        public EffectTag[] tags { get; private set; }

        public bool hidden { get; private set; }

        public bool spread { get; private set; }

        public AssetRef<Sprite> Icon { get; private set; }

        public string Caption
        {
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
                // As with characters, an empty localized description leaves only the caption.
                // Otherwise the two are joined with a newline.
                if (string.IsNullOrEmpty(description))
                    return capiton;
                return capiton + System.Environment.NewLine + description;
            }
        }

        public bool IsRestrict(Effect effect, CharacterEntity context)
        {
            // An empty restrictions array returns false, so such an effect restricts nothing. The
            // first matching restriction ends the loop.
            foreach (var restrict in effectsRestrictions)
            {
                if (restrict.IsRestrict(effect, context))
                    return true;
            }
            return false;
        }

        public ICharacterModifyAction HeroDeselectedAction { get; private set; }

        public ICharacterModifyAction HeroSelectedAction { get; private set; }

        public bool DontRunHeroSelectedActionOnLoad { get; private set; }

        public ILifeTime GetLifeTime()
        {
            return lifeTime.Create();
        }

        /// <summary>
        /// This explicit IViewable member returns the loaded sprite, while the public Icon property
        /// exposes the asset reference itself.
        /// </summary>
        Sprite IViewable.Icon
        {
            get { return Icon.asset; }
        }

        public ICharacterModifyAction onApplyAction { get; private set; }

        public ICharacterModifyAction preAction { get; private set; }

        public ICharacterModifyAction periodicAction { get; private set; }

        /// <summary>
        /// randomRepeatTime switches the inspector between one fixed repeat interval and a min/max
        /// pair.
        /// </summary>
        [InspectorHideIf("randomRepeatTime")]
        public double periodicActionRepeatTime { get; private set; }

        [InspectorShowIf("randomRepeatTime")]
        public double periodicActionRepeatTimeMin { get; private set; }

        [InspectorShowIf("randomRepeatTime")]
        public double periodicActionRepeatTimeMax { get; private set; }

        public bool randomRepeatTime;

        public ICharacterModifyAction postAction { get; private set; }
    }
}
