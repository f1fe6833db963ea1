/*
 * Defines yes/no checks that decide whether a balance rule may fire for a given character. Each
 * check derives from ITriggerCondition and answers through CanTrigger. A check reads either the
 * character's stats, effects, perks, equipment, items, task, movement or selection state, or
 * global state reached through R.game, such as difficulty, the current zone and the squad. Most
 * checks are set up through serialized inspector fields, and MultiConditionTrigger nests other
 * checks to combine them. Each check also gives a localized ConditionDescription whose key comes
 * from its type name, plus a ContinueTrigger flag that callers read.
 */
using FullInspector;
using UnityEngine;
using System;
using System.Linq;

namespace Balance
{
    /// <summary>
    /// Base of all conditions: subclasses implement CanTrigger and may override the description and
    /// ContinueTrigger.
    /// </summary>
    public abstract class ITriggerCondition
    {
        public abstract bool CanTrigger(CharacterEntity character);

        /// <summary>
        /// The default text is looked up under the runtime type name plus "_description", so
        /// AlwaysTrigger uses the key "AlwaysTrigger_description" unless it overrides this.
        /// </summary>
        public virtual string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description"); }
        }

        /// <summary>
        /// Defaults to true; among the conditions here only ItemRequire reports false.
        /// </summary>
        public virtual bool ContinueTrigger
        {
            get { return true; }
        }
    }

    public class AlwaysTrigger : ITriggerCondition
    {
        public override bool CanTrigger(CharacterEntity character)
        {
            return true;
        }
    }

    public class IsEasyMode : ITriggerCondition
    {
        public override bool CanTrigger(CharacterEntity character)
        {
            return R.game.world.isEasyMode;
        }
    }
    public class IsHardMode : ITriggerCondition
    {
        public override bool CanTrigger(CharacterEntity character)
        {
            // Exact complement of IsEasyMode, so exactly one of the two passes at any moment.
            return !R.game.world.isEasyMode;
        }
    }

    /// <summary>
    /// Matches the current zone either by its shape config or by its position in the world's zone
    /// list.
    /// </summary>
    public class ZoneTriggerCondition : ITriggerCondition
    {
        [SerializeField]
        private bool byConfig;
        [SerializeField, InspectorShowIf("byConfig")]
        private ArcticZoneConfig[] configs;
        [SerializeField, InspectorHideIf("byConfig")]
        private Range<int> index;

        public override bool CanTrigger(CharacterEntity character)
        {
            var game = R.game.env;
            var zone = game.world.CurrentZone;
            // When byConfig is set but there is no current zone, the check falls through to the
            // index range instead of returning false.
            if (byConfig && zone != null)
            {
                return configs.Contains(zone.Shape.config); 
            }
            else
            {
                // With no match FindIndex gives -1, which passes only if index.min is -1 or lower.
                // Both bounds are inclusive: min 1 and max 3 accept the second through fourth
                // zones.
                int findedIndex = game.world.ZoneEntities.FindIndex(z => z == zone);
                return findedIndex >= index.min && findedIndex <= index.max;
            }
        }
    }

    /// <summary>
    /// Combines nested conditions with the chosen logic, stopping early as LINQ Any and All do. An
    /// empty array yields false for Any and true for All.
    /// </summary>
    public class MultiConditionTrigger : ITriggerCondition
    {
        public ITriggerCondition[] conditions;
        public MultiConditionLogic logic;

        public override bool CanTrigger(CharacterEntity character)
        {
            switch (logic)
            {
                case MultiConditionLogic.Any:
                    return conditions.Any(c => c.CanTrigger(character));
                case MultiConditionLogic.All:
                    return conditions.All(c => c.CanTrigger(character));
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Compares one stat of the character against borderValue using the chosen operator.
    /// </summary>
    public class ComparsionTrigger : ITriggerCondition
    {
        private enum CompareOperator
        {
            Greater,
            Less,
            GreaterOrEqual,
            LessOrEqual,
        }
        [SerializeField]
        private CompareOperator compareOperator;

        [SerializeField]
        private double borderValue;

        [SerializeField]
        private StatType type;

        public override bool CanTrigger(CharacterEntity character)
        {
            switch (compareOperator)
            {
                case CompareOperator.Greater:
                    return character.stats[type].value > borderValue;
                case CompareOperator.GreaterOrEqual:
                    return character.stats[type].value >= borderValue;
                case CompareOperator.Less:
                    return character.stats[type].value < borderValue;
                case CompareOperator.LessOrEqual:
                    return character.stats[type].value <= borderValue;
                default:
                    // Reached only for an operator value outside the four declared ones.
                    throw new InvalidOperationException();
            }
        }

        public override string ConditionDescription
        {
            // The key includes the operator name, so Greater yields
            // "ComparsionTriggerGreater_description", with the stat type and border value passed
            // as arguments.
            get { return LC.T(this.GetType().Name + compareOperator + "_description", type, borderValue); }
        }
    }

    public class HasEffectTrigger : ITriggerCondition
    {
        [SerializeField]
        private Effect effect;

        public override bool CanTrigger(CharacterEntity character)
        {
            return character.HasEffect(effect);
        }

        public override string ConditionDescription
        {
            get { return LC.T(this.GetType().Name + "_description", effect.Caption); }
        }
    }

    /// <summary>
    /// Counts heroes in the same situation as the character and tests that count with the
    /// comparator.
    /// </summary>
    public class CharactersInTheSameBuilding : ITriggerCondition
    {
        [SerializeField]
        private Comparator<int> condition;
        [SerializeField]
        private ICharacterSelector selector;

        public override bool CanTrigger(CharacterEntity character)
        {
            if (character == null)
                return false;

            // Candidates are the squad heroes, narrowed by selector when one is set. A candidate
            // is kept only if it is indoors exactly when the character is: both have a CurrentRoom
            // or both lack one.
            var heroes =
                    (selector == null ? R.game.world.squad.Heroes : selector.GetCharacters(R.game.world.squad.Heroes))
                    .Where(h => (h.CurrentRoom == null) == (character.CurrentRoom == null));

            // Outdoors, every remaining hero counts; indoors, only those whose room is in the same
            // building. The character counts itself when it is among the candidates, so a lone
            // hero in a building gives 1.
            int count = (character.room == null
                      ? heroes.Count()
                      : heroes.Count(h => h.room.Building == character.room.Building));

            return condition.IsMet(count);
        }

        public override string ConditionDescription
        {
            get { return LC.T(this.GetType().Name + "_description"); }
        }
    }

    public class HasPerkTrigger : ITriggerCondition
    {
        [SerializeField]
        private Perk perk;

        public override bool CanTrigger(CharacterEntity character)
        {
            return character.Description.perks.Contains(perk);
        }
            
        public override string ConditionDescription
        {
            get { return LC.T(this.GetType().Name + "_description", perk.Caption); }
        }
    }

    public class HasNoEffectTrigger : ITriggerCondition
    {
        [SerializeField]
        private Effect effect;

        public override bool CanTrigger(CharacterEntity character)
        {
            return !character.HasEffect(effect);
        }
        
        public override string ConditionDescription
        {
            get { return LC.T(this.GetType().Name + "_description", effect.Caption); }
        }
    }

    /// <summary>
    /// Checks how long an effect has been active on the character.
    /// </summary>
    public class HasEffectOverPeriod : ITriggerCondition
    {
        [SerializeField]
        private Effect effect;
        [SerializeField]
        private float periodInSeconds;
        [SerializeField]
        private bool rise;



        public override bool CanTrigger(CharacterEntity character)
        {
            var effectInstance = character.Effects.Find(x => x.effect == effect);
            if (effectInstance == null)
                return false;

            // Without rise, this holds on every check once the effect has run periodInSeconds.
            // With rise, it holds only on the check where the threshold is crossed: with a period
            // of 5, previous 4.9 and current 5.1 pass, but the next check with previous 5.1 fails.
            return effectInstance.lifeTime.activeTime >= periodInSeconds
                && (!rise || effectInstance.lifeTime.prevActiveTime < periodInSeconds);
        }

        public override string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description", effect.Caption); }
        }
    }


    /// <summary>
    /// Requires either anything in a given equipment slot or one specific piece of equipment.
    /// </summary>
    public class EquipmentRequire : ITriggerCondition
    {
        [SerializeField]
        private bool any;

        private enum EquipmentType
        {
            Outerwear,
            ToolWeapon,
            Accessory
        }

        [SerializeField, InspectorShowIf("any")]
        private EquipmentType equipmentType;

        [SerializeField, InspectorHideIf("any")]
        private Equipment equipment;

        public Equipment Equipment
        {
            get { return equipment; }
            set { equipment = value; }
        }

        public bool canBeBroken;

        /// <summary>
        /// True when the squad's known equipment list contains the configured equipment.
        /// </summary>
        public bool IsKnown
        {
            get
            {
                return R.game.world.squad.KnownEquipment.Contains(equipment);
            }
        }

        public override bool CanTrigger(CharacterEntity character)
        {
            if (any)
            {
                // An equipmentType outside the three cases leaves the switch and falls through to
                // the specific-equipment checks below.
                switch (equipmentType)
                {
                    case EquipmentType.Accessory:
                        return character.Ammo.CurrentAccessory != null;
                    case EquipmentType.Outerwear:
                        return character.Ammo.CurrentOuterwear != null;
                    case EquipmentType.ToolWeapon:
                        return character.Ammo.CurrentToolWeapon != null;
                }
            }

            if (equipment is Outerwear)
                return character.Ammo.CurrentOuterwear == equipment;
            // A tool or weapon also counts when one usable copy is in the character's items;
            // canBeBroken is passed on to decide whether broken copies count.
            if (equipment is ToolWeapon)
                return character.Ammo.CurrentToolWeapon == equipment || character.Items.HasAvailableItems(equipment, 1, canBeBroken);
            if (equipment is Accessory)
                return character.Ammo.CurrentAccessory == equipment;
            // Equipment of none of the three kinds, including null, never matches.
            return false;
        }
        
        public override string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description", equipment.Caption); }
        }
    }
    /// <summary>
    /// Requires the character to have the configured item and amount available.
    /// </summary>
    public class ItemRequire : ITriggerCondition
    {
        [SerializeField]
        private ItemInstance item;

        public ItemInstance Item { get { return item; } }
        public bool IsToolWeapon
        {
            get { return item.item is ToolWeapon; }
        }

        public override bool CanTrigger(CharacterEntity character)
        {
            return character.Items.HasAvailableItems(item);
        }

        public override string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description", item.item.Caption, item.Amount); }
        }

        /// <summary>
        /// Overrides the base value of true.
        /// </summary>
        public override bool ContinueTrigger
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Passes unless the matching slot holds exactly the configured equipment; an unknown kind or
    /// null always passes.
    /// </summary>
    public class HasNoEquipment : ITriggerCondition
    {
        [SerializeField]
        private Equipment equipment;

        public override bool CanTrigger(CharacterEntity character)
        {
            if (equipment is Outerwear)
                return character.Ammo.CurrentOuterwear != equipment;
            if (equipment is ToolWeapon)
                return character.Ammo.CurrentToolWeapon != equipment;
            if (equipment is Accessory)
                return character.Ammo.CurrentAccessory != equipment;
            return true;
        }

        public override string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description", equipment.Caption); }
        }
    }

    public class CharacterStateRequire : ITriggerCondition
    {
        [SerializeField]
        private bool not;
        [SerializeField]
        private CharacterState.StateType state;

        public override bool CanTrigger(CharacterEntity character)
        {
            // With not false this is CurrentState == state; with not true it becomes CurrentState
            // != state.
            return !((character.Instance.CurrentState == state) == not);
        }


        public override string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description", LC.T(state.ToString())); }
        }
    }

    /// <summary>
    /// Tests the character's active task, optionally against a list of tasks.
    /// </summary>
    public class ActiveTask : ITriggerCondition
    {
        private enum CompareOperator
        {
            HasActiveTask,
            HasNotActiveTask,
        }

	    [SerializeField] 
        [InspectorShowIf("compareOperator", CompareOperator.HasActiveTask)]
        private bool cantBeCompleted;

        [SerializeField]
        private CompareOperator compareOperator;

        public bool useList;
        
        [InspectorShowIf("useList")]
        public Task[] tasks;

        public override bool CanTrigger(CharacterEntity character)
        {
            var actTask = character.ActiveTask;
            switch (compareOperator)
            {
                case CompareOperator.HasNotActiveTask:
                    // Without useList, any active task fails. With useList, an active task passes
                    // only when it is not in tasks, so an empty list always passes.
                    return actTask == null || (useList && tasks.All(t => t != actTask.task));
                case CompareOperator.HasActiveTask:
                    // Needs a task. With cantBeCompleted set, the task must not yet be completed;
                    // with useList, it must be one of tasks, so an empty list always fails.
                    return(actTask != null && !(cantBeCompleted && actTask.IsCompleted) && (!useList || tasks.Any(t => t == actTask.task)));
                default:
                    return false;
            }
        }
    }

    public class IsRunningCondition : ITriggerCondition
    {
	
        [SerializeField]
        private bool isRunning;

        [SerializeField]
        private bool isWalking;

        /// <summary>
        /// Both flags: running or walking passes. One flag: only that movement passes. Neither
        /// flag: the character must be standing still.
        /// </summary>
        public override bool CanTrigger(CharacterEntity character)
        {
            if (isRunning && isWalking)
            {
                return character.Instance.IsRunning || character.Instance.Goes;
            }
            if (isRunning)
            {
                return character.Instance.IsRunning;
            }
            if (isWalking)
            {
                return character.Instance.Goes;
            }
            return !character.Instance.IsRunning && !character.Instance.Goes;
        }

    }

    public class IsSelectedDeselected : ITriggerCondition
    {

        [SerializeField]
        private bool isDeselected;

        public override bool CanTrigger(CharacterEntity character)
        {
            // isDeselected flips the result, so the check passes for characters that are not
            // selected.
            var sel = character.Instance.IsThisSelected;	
            if (isDeselected == true)
            {
                sel = !sel;
            }
            return sel;
        }
      
    }

    public class IsAvailablePlaceInInventory : ITriggerCondition
    {
        [SerializeField]
        private ItemInstance[] items;

        /// <summary>
        /// Last slot count computed by CanTrigger, shown in the description. It stays 0 until
        /// CanTrigger has run, and afterwards reflects the most recent character checked.
        /// </summary>
        private int count;

        public IsAvailablePlaceInInventory(ItemInstance[] items)
        {
            this.items = items;
        }

        public override string ConditionDescription
        {
            get { return LC.T(GetType().Name + "_description", count); }
        }

        public override bool CanTrigger(CharacterEntity character)
        {
            // CanTrigger must run before ConditionDescription is read, or the number shown will
            // not match this character.
            count = character.Items.SlotsNeeded(items);

            return character.Items.HasFreeSlots(items);
        }
    }

    public class ProbabilityRule: ITriggerCondition
	{
        [InspectorComment(CommentType.Error, "Inversed probaility! (0 - always trigger, 1 - never trigger)")]
	    [SerializeField]
	    private bool useRandomSettings;

		[SerializeField]
		private double probability;

        [SerializeField, InspectorShowIf("useRandomSettings")]
        private RandomTag randomTag;
		
		/// <summary>
		/// The direct path passes when a uniform draw in [0,1) exceeds probability: 0.3 passes
		/// about 70% of the time, 0 almost always, and 1 never. The tagged path gives GetRandom the
		/// complementary chance, 1 - probability.
		/// </summary>
		public override bool CanTrigger(CharacterEntity context)
		{
            if (useRandomSettings)
                return R.game.world.randomController.GetRandom(randomTag, (float)(1 - probability));
            else
                return context.random.NextDouble() > probability;
			
		}

	}
}
