/*
 * Holds the condition types that IConditionGetter assets turn into runtime ConditionInstance
 * objects. Each getter's Create copies its inspector settings into a private nested instance. The
 * instance answers IsMet in one of three ways: by reading live game state (zones, anomaly levels,
 * the selected character, the squad), by caching a count that OnUpdateState refreshes through the
 * CompareConditionInstance base, or by keeping a flag that static methods set from UI events. The
 * tutorial-dialog and dialog-opened getters keep a static list of every instance they create, so
 * those static methods reach all of them at once.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Becomes met once the anomaly tied to the chosen settings reaches activationValue; with raise
    /// set, it only reports a rise that happens after creation.
    /// </summary>
    public class AnomalyValueCondition : IConditionGetter
    {
        [SerializeField]
        private float activationValue;

        [SerializeField]
        private bool raise;

        [SerializeField]
        private AnomalyScaleSettings anomalySettings;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            // Passes itself so the instance can copy activationValue, while the settings and the
            // raise flag go as separate arguments.
            return new AnomalyValueInternalConditionInstance(env, this, anomalySettings, raise);
        }

        [Serializable]
        private class AnomalyValueInternalConditionInstance : ConditionInstance, IAnomalyChangeAction
        {
            [SerializeField]
            private float activationValue;

            [SerializeField]
            private AnomalyScaleSettings anomalySettings;

            /// <summary>
            /// Marked for serialization alongside the other fields, and nothing in this class
            /// clears it once it is set.
            /// </summary>
            [SerializeField]
            bool disabled;

            public AnomalyValueInternalConditionInstance(IGameSessionEnvironment env, AnomalyValueCondition condition, AnomalyScaleSettings settings, bool raise) : base(env)
            {
                activationValue = condition.activationValue;
                anomalySettings = settings;
                // With raise set, an anomaly already at or above the threshold disables the
                // condition for good. With threshold 0.5, a value of 0.7 at creation leaves it
                // unmet forever, while 0.3 at creation lets it pass once the value later reaches
                // 0.5. IsMet can run here because env, activationValue and the settings are
                // already stored.
                if (raise)
                {
                    if (IsMet)
                    {
                        disabled = true;
                    }
                }
            }

            public override bool IsMet
            {
                get
                {
                    if (disabled)
                    {
                        return false;
                    }
                    // A null settings field falls back to the global anomaly settings from B.ABC.
                    AnomalyScaleSettings anomalySettings = (this.anomalySettings != null) ? this.anomalySettings : B.ABC.AnomalySettings;
                    List<ZoneEntity> zoneEntities = env.world.ZoneEntities;
                    ZoneEntity zoneEntity = null;
                    // The first zone whose anomaly uses these settings decides; later zones with
                    // the same settings are not looked at.
                    for (int i = 0; i < zoneEntities.Count; i++)
                    {
                        if (zoneEntities[i].Anomaly.Settings == anomalySettings)
                        {
                            zoneEntity = zoneEntities[i];
                            break;
                        }
                    }
                    // No zone carrying this anomaly means the condition is unmet.
                    if (zoneEntity == null)
                    {
                        return false;
                    }
                    // Inclusive: a value exactly equal to activationValue passes.
                    return (zoneEntity.Anomaly.Value >= activationValue);
                }
            }
        }
    }

    /// <summary>
    /// Tests the zone the world currently reports, either by its config or by its position in the
    /// world's zone list.
    /// </summary>
    public class ZoneCondition : IConditionGetter
    {
        [SerializeField]
        bool byConfig;

        [SerializeField]
        [InspectorShowIf("byConfig")]
        ArcticZoneConfig[] configs;

        /// <summary>
        /// Inclusive bounds on the current zone's position in the world's zone list.
        /// </summary>
        [SerializeField]
        [InspectorHideIf("byConfig")]
        Range<int> index;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new InternalZoneCondition(env, byConfig, configs, index);
        }

        [Serializable]
        private class InternalZoneCondition : ConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            bool byConfig;

            [SerializeField]
            ArcticZoneConfig[] configs;

            [SerializeField]
            Range<int> index;

            public InternalZoneCondition(IGameSessionEnvironment env, bool byConfig, ArcticZoneConfig[] configs, Range<int> index) : base(env)
            {
                this.byConfig = byConfig;
                this.configs = configs;
                this.index = index;
            }

            public override bool IsMet
            {
                get
                {
                    var zone = env.world.CurrentZone;
                    // When byConfig is set but there is no current zone, the code falls through
                    // and the index range decides instead.
                    if (byConfig && zone != null)
                    {
                        return configs.Contains(zone.Shape.config);
                    }
                    // FindIndex gives -1 when the zone is not in the list, which passes only if
                    // index.min is -1 or lower. With min 2 and max 4, a zone at position 3 passes,
                    // while positions 1 and 5 do not.
                    int zoneIndex = env.world.ZoneEntities.FindIndex(z => z == zone);
                    return zoneIndex >= index.min && zoneIndex <= index.max;
                }
            }
        }
    }

    /// <summary>
    /// Met when at least one hero picked by the selector passes the character test.
    /// </summary>
    public class CharacterCondition : IConditionGetter
    {
        [SerializeField]
        ICharacterSelector charSelector;

        [SerializeField]
        ITriggerCondition charCondition;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharacterConditionInstance(env, this);
        }

        [Serializable]
        private class CharacterConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            /// <summary>
            /// Not marked for serialization; LoadState rebuilds it from the selector whenever
            /// SetEnv installs a new environment.
            /// </summary>
            IEnumerable<CharacterEntity> characters;

            [SerializeField]
            ICharacterSelector charSelector;
            [SerializeField]
            ITriggerCondition charCondition;

            public CharacterConditionInstance(IGameSessionEnvironment env, CharacterCondition cc) : base(env)
            {
                characters = cc.charSelector.GetCharacters(env.world.squad.Heroes);
                charSelector = cc.charSelector;
                charCondition = cc.charCondition;
            }

            protected override void LoadState()
            {
                characters = charSelector.GetCharacters(env.world.squad.Heroes);
            }

            public override bool IsMet
            {
                get
                {
                    foreach (var character in characters)
                    {
                        // Heroes without a live Instance are skipped rather than tested; if none
                        // remain, the condition is unmet.
                        if (character.Instance == null)
                        {
                            continue;
                        }
                        if (charCondition.CanTrigger(character))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Measures straight-line distance between selected heroes and selected props. The allHeroes
    /// and allProps flags choose, for each side, whether every item or just one must fit.
    /// </summary>
    public class CharacterDistanceCondition : IConditionGetter
    {
        public ICharacterSelector charSelector;
        public ITaskHolderSelector propSelector;

        public bool allHeroes;
        public bool allProps;

        public Comparator<float> comparer;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharDistanceInstance(env, this);
        }

        [Serializable]
        private class CharDistanceInstance : ConditionInstance, IUpdateTimeAction
        {
            IEnumerable<CharacterEntity> characters;
            IEnumerable<PropsEntity> props;

            public ICharacterSelector charSelector;
            public ITaskHolderSelector propSelector;

            public bool allHeroes;
            public bool allProps;

            public Comparator<float> comparer;

            public CharDistanceInstance(IGameSessionEnvironment env, CharacterDistanceCondition parent) : base(env)
            {
                charSelector = parent.charSelector;
                propSelector = parent.propSelector;
                allHeroes = parent.allHeroes;
                allProps = parent.allProps;
                comparer = parent.comparer;
                // Must come after the field copies, because LoadState reads the two selectors.
                LoadState();
            }

            protected override void LoadState()
            {
                // Each selected holder must be a PropsEntity. Select is deferred, so the direct
                // cast runs when IsMet enumerates props and throws there for any other type.
                props = propSelector.GetTaskHolders(env.world.AllPropsAsHolders).Select(holder => (PropsEntity)holder);
                characters = charSelector.GetCharacters(env.world.squad.Heroes);
            }

            public override bool IsMet
            {
                get
                {
                    // Take comparer LessOrEqual 5, allHeroes false and allProps true. A hero 3 and
                    // 7 units from two props fails on the 7, while a hero 2 and 4 units away
                    // passes, so the condition is met.
                    foreach (CharacterEntity character in characters)
                    {
                        if (character.Instance == null)
                        {
                            continue;
                        }
                        bool suitableCharacter = SuitableCharacter(character);
                        // In all-heroes mode the first unsuitable hero fails the whole check; in
                        // any-hero mode the first suitable one passes it.
                        if (allHeroes && !suitableCharacter)
                        {
                            return false;
                        }
                        if (!allHeroes)
                        {
                            if (suitableCharacter)
                            {
                                return true;
                            }
                        }
                    }
                    // Reached only when no early return fired: true in all-heroes mode (including
                    // when no hero has an Instance), false in any-hero mode.
                    return allHeroes;
                }
            }

            private bool SuitableCharacter(CharacterEntity character)
            {
                foreach (PropsEntity prop in props)
                {
                    float dist = ((prop.Instance.transform.position - character.Instance.transform.position)).magnitude;
                    bool fits = comparer.IsMet(dist);
                    if (allProps && !fits)
                    {
                        return false;
                    }

                    if (!allProps)
                    {
                        if (fits)
                        {
                            return true;
                        }
                    }
                }
                // An empty prop selection makes a hero suitable in all-props mode and unsuitable
                // otherwise.
                return allProps;
            }
        }
    }

    /// <summary>
    /// Becomes met when the tutorial dialog with panelTextKey is reported clicked through the
    /// static DialogClicked.
    /// </summary>
    public class TutorialDialogClicked : IConditionGetter
    {
        [SerializeField]
        string panelTextKey;

        /// <summary>
        /// Shared by every TutorialDialogClicked asset. The first Create allocates it, and only
        /// null entries are ever pruned, so each instance made stays here and keeps receiving
        /// clicks.
        /// </summary>
        static List<TutorialDialogClickedInstance> instances;

        public static void DialogClicked(string dialogKey)
        {
            // A click before any instance exists is dropped, not remembered for instances created
            // later.
            if (instances == null) return;

            instances.RemoveAll(i => i == null);

            // Every registered instance with a matching key is set met, and nothing here resets
            // it, so it stays met afterwards.
            instances.Where(i => i.dialogKey == dialogKey).ForEach(i =>
            {
                i.met = true;
            });
        }

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            if (instances == null)
            {
                instances = new List<TutorialDialogClickedInstance>();
            }

            instances.RemoveAll(i => i == null);

            TutorialDialogClickedInstance res = new TutorialDialogClickedInstance(env, panelTextKey);
            instances.Add(res);
            return res;
        }

        private class TutorialDialogClickedInstance : ConditionInstance, IUpdateTimeAction
        {
            public string dialogKey;

            /// <summary>
            /// Written only by DialogClicked; it starts false for each new instance.
            /// </summary>
            public bool met = false;

            public TutorialDialogClickedInstance(IGameSessionEnvironment env, string key) : base(env)
            {
                dialogKey = key;
            }

            public override bool IsMet
            {
                get
                {
                    return met;
                }
            }
                
        }
    }

    /// <summary>
    /// Condition for dialog opening.
    /// </summary>
    public class DialogOpenedCondition : IConditionGetter
    {
        [SerializeField]
        DialogType dialog;

        [SerializeField]
        Condition state;

        public enum Condition
        {
            Open,
            Close
        }

        public enum DialogType
        {
            Inventory,
            Map,
            Tools,
            Bio,
            Lore
        }

        /// <summary>
        /// Dialog types whose open and close reports SetDialogOpened drops; the set is shared
        /// across all assets.
        /// </summary>
        static System.Collections.Generic.HashSet<DialogType> disabled = new System.Collections.Generic.HashSet<DialogType>();

        /// <summary>
        /// Adding and removing are idempotent: disabling a type twice keeps one entry, and enabling
        /// a type that is not disabled does nothing.
        /// </summary>
        public static void EnableDisableDialogEvent(DialogType d, bool enable)
        {
            if (enable)
            {
                if (disabled.Contains(d))
                {
                    disabled.Remove(d);
                }
            }
            else
            {
                if (!disabled.Contains(d))
                {
                    disabled.Add(d);
                }
            }
        }

        static List<DialogOpenedInstance> instances;

        public static void SetDialogOpened(DialogType d, Condition state)
        {
            if (instances == null) return;
            // Reports for a disabled type are discarded, not queued, so instances keep their
            // previous met value.
            if (disabled.Contains(d)) return;

            instances.RemoveAll(i => i == null);

            instances.Where(i => i.dialog == d).ForEach(i =>
            {
                // met follows the latest report: an instance waiting for Close turns false on an
                // Open report and true on the next Close.
                i.met = state == i.state;
            });
        }

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            if (instances == null)
            {
                instances = new List<DialogOpenedInstance>();
            }

            instances.RemoveAll(i => i == null);

            DialogOpenedInstance res = new DialogOpenedInstance(env, dialog, state);
            instances.Add(res);
            return res;
        }

        private class DialogOpenedInstance : ConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            public DialogType dialog;
            [SerializeField]
            public Condition state;

            public bool met = false;

            public DialogOpenedInstance(IGameSessionEnvironment env, DialogType d, Condition s) : base(env)
            {
                dialog = d;
                state = s;
            }

            public override bool IsMet
            {
                get
                {
                    return met;
                }
            }

        }
    }

    /// <summary>
    /// Checks live on each read whether the character under player control has the configured
    /// description.
    /// </summary>
    public class CharacterSelectedCondition : IConditionGetter
    {
        [SerializeField]
        CharacterDescription character;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharacterSelectedConditionInstance(env, character);
        }

        private class CharacterSelectedConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            public CharacterDescription character;

            public CharacterSelectedConditionInstance(IGameSessionEnvironment env, CharacterDescription d) : base(env)
            {
                character = d;
            }

            public override bool IsMet
            {
                get
                {
                    // Unmet while no character is selected; the check short-circuits before
                    // touching Entity.
                    return InputController.CurrentCharacter != null && InputController.CurrentCharacter.Entity.Description == character;
                }
            }
        }
    }

    /// <summary>
    /// Counts the selector's matches among heroes, or among all squad characters when
    /// includeAnomalies is set, and compares that count.
    /// </summary>
    public class CharactersCountBySelectorCondition : IConditionGetter
    {
        [SerializeField]
        Comparator<int> condition;

        [SerializeField]
        ICharacterSelector selector;

        [SerializeField]
        bool includeAnomalies;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharactersCountBySelectoInternalConditionInstance(env, this);
        }

        private class CharactersCountBySelectoInternalConditionInstance : CompareConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            ICharacterSelector selector;

            [SerializeField]
            bool includeAnomalies;

            public CharactersCountBySelectoInternalConditionInstance(IGameSessionEnvironment env, CharactersCountBySelectorCondition condition) : base(env, condition.condition)
            {
                selector = condition.selector;
                includeAnomalies = condition.includeAnomalies;
            }

            public override void OnUpdateState()
            {
                // With GreaterOrEqual 2 and three matching characters, currentAmount becomes 3 and
                // the condition is met. Before the first call here, it stays unmet.
                currentAmount = selector.GetCharacters(includeAnomalies ? env.squad.Characters : env.squad.Heroes).Count();
            }
        }
    }

    public class CharactersInSquadCountCondition : IConditionGetter
    {
        [SerializeField]
        Comparator<int> condition;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharactersInSquadCountConditionInstance(env, this);
        }

        private class CharactersInSquadCountConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            Comparator<int> condition;

            public CharactersInSquadCountConditionInstance(IGameSessionEnvironment env, CharactersInSquadCountCondition condition) : base(env)
            {
                this.condition = condition.condition;
            }

            public override bool IsMet
            {
                get
                {
                    // Reads the hero count live on every check, so unlike the
                    // CompareConditionInstance variants it needs no OnUpdateState call.
                    return condition.IsMet(env.squad.Heroes.Count);
                }
            }
        }
    }

    /// <summary>
    /// Counts heroes for which HasEffects reports the configured effect array, then compares that
    /// count.
    /// </summary>
    public class CharactersWithEffectsCondition : IConditionGetter
    {
        [SerializeField]
        Effect[] effects;

        [SerializeField]
        Comparator<int> condition;
        
        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharactersWithEffectsInternalConditionInstance(env, this);
        }
        
        /// <summary>
        /// Unmet until OnUpdateState first writes the count, because the base class tracks whether
        /// a value was set.
        /// </summary>
        private class CharactersWithEffectsInternalConditionInstance : CompareConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            Effect[] effects;

            public CharactersWithEffectsInternalConditionInstance(IGameSessionEnvironment env, CharactersWithEffectsCondition condition) : base(env, condition.condition)
            {
                effects = condition.effects;
            }
            
            public override void OnUpdateState()
            {
                currentAmount = env.squad.Heroes.Count(x => x.HasEffects(effects));
            }
        }
    }

    /// <summary>
    /// Counts heroes carrying the one configured effect.
    /// </summary>
    public class CharactersWithEffectCondition : IConditionGetter
    {
        [SerializeField]
        Effect effect;

        [SerializeField]
        Comparator<int> condition;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharactersWithEffectInternalConditionInstance(env, this);
        }

        private class CharactersWithEffectInternalConditionInstance : CompareConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            Effect effect;

            public CharactersWithEffectInternalConditionInstance(IGameSessionEnvironment env, CharactersWithEffectCondition condition) : base(env, condition.condition)
            {
                effect = condition.effect;
            }

            public override void OnUpdateState()
            {
                currentAmount = env.squad.Heroes.Count(x => x.HasEffect(effect));
            }
        }
    }

    /// <summary>
    /// Counts heroes without the effect: with four heroes and one affected, currentAmount becomes
    /// 3.
    /// </summary>
    public class CharactersWithNoEffectCondition : IConditionGetter
    {
        [SerializeField]
        Effect effect;

        [SerializeField]
        Comparator<int> condition;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new CharactersWithNoEffectConditionInternalConditionInstance(env, this);
        }

        private class CharactersWithNoEffectConditionInternalConditionInstance : CompareConditionInstance, IUpdateTimeAction
        {
            [SerializeField]
            Effect effect;

            public CharactersWithNoEffectConditionInternalConditionInstance(IGameSessionEnvironment env, CharactersWithNoEffectCondition condition) : base(env, condition.condition)
            {
                effect = condition.effect;
            }

            public override void OnUpdateState()
            {
                currentAmount = env.squad.Heroes.Count(x => !x.HasEffect(effect));
            }
        }
    }

}
