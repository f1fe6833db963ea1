/*
 * Holds gameplay configuration and the checks that read it: a story quest definition, a component
 * that hides an object while it overlaps wall tiles, QTE definitions with their eligibility
 * conditions, a controller that picks a QTE, the Task definition with its start and continue
 * checks, and rules that test a task holder for task generation. QTEController.GetSuitableQTE
 * filters candidate QTEs through each QTE's IQTECondition list, and those conditions read either
 * the controller's own history or R.game.world.QTEHistory. A QTE is recorded in the controller's
 * history only when a roll selects it, so that history feeds the Count and Depend checks of later
 * calls. Task.GetConditionsMessage runs largely the same checks as Task.CanStart, but builds the
 * failure text instead of a yes or no.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using FullInspector;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Balance
{

    /// <summary>
    /// Quest settings filled in through the inspector; the fields tagged
    /// InspectorShowIf("HasChoises") are shown only while HasChoises is true, and since HasChoises
    /// is virtual a subclass can hide them by overriding it.
    /// </summary>
    public class StoryQuest : BalanceObject<StoryQuest>
    {
        public IConditionGetter[] triggerCondtion;
        public IConditionGetter[] condtion;
        [InspectorShowIf("HasChoises")]
        public StoryEventChoise[] activationChoises;
        [InspectorShowIf("HasChoises")]
        public StoryEventChoise[] choises;
        [InspectorShowIf("HasChoises")]
        public AssetRef<Sprite> icon;
        [InspectorShowIf("HasChoises")]
        public AssetRef<Sprite> image;
        public IStoryEventAction[] actions;
        [SerializeField, InspectorShowIf("HasChoises")]
        protected string captionKey = string.Empty;
        [SerializeField, InspectorShowIf("HasChoises")]
        protected string descriptionKey = string.Empty;
        [SerializeField, InspectorShowIf("HasChoises")]
        protected string activationDescriptionKey = string.Empty;
        [SerializeField]
        public bool disableLogging;

        public bool Infinite
        {
            get;
            private set;
        }

        public bool DontCheckOnStart
        {
            get;
            private set;
        }

        public virtual bool Hidden
        {
            get;
            private set;
        }

        /// <summary>
        /// Each text property passes its stored key to LC.T on every read; the keys default to an
        /// empty string, not null.
        /// </summary>
        public string caption
        {
            get { return LC.T(captionKey); }
        }

        public string description
        {
            get { return LC.T(descriptionKey); }
        }

        public string activationDescription
        {
            get { return LC.T(activationDescriptionKey); }
        }

        /// <summary>
        /// Returns true here, so in this class every field gated on HasChoises stays visible.
        /// </summary>
        public virtual bool HasChoises
        {
            get
            {
                return true;
            }
        }
    }

}

/// <summary>
/// Tracks how many WallTile colliders overlap this trigger and keeps obj inactive while that number
/// is above zero.
/// </summary>
public class ObjectHideByCollistion: MonoBehaviour
{
	[SerializeField]
	private GameObject obj;
	private int enterCount;

	/// <summary>
	/// obj is deactivated on every wall enter, not just the first; enterCount records how many
	/// walls now overlap.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if(other.GetComponent<WallTile>() != null)
		{
			obj.SetActive(false);
			enterCount++;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if(other.GetComponent<WallTile>() != null)
		{
			// The clamp at zero covers an exit without a counted enter, so an unmatched exit still
			// shows obj instead of driving the count negative and keeping it hidden later.
			enterCount--;
			if(enterCount < 0)
				enterCount = 0;
			if(enterCount == 0)
				obj.SetActive(true);
		}
	}
}

namespace Balance
{
    /// <summary>
    /// A QTE definition, picked by QTEController according to Probability once all of its
    /// Conditions pass.
    /// </summary>
    public class QTE : BalanceObject<QTE>, IProbability
    {
        public bool LockInput { get; private set; }
        public bool ShowQTEInScreenCenter { get; private set; }
        public bool hideOtherQTE { get; private set; }

        [InspectorRange(0, 1)]
        public float Probability { get; private set; }

        /// <summary>
        /// A null list counts as no conditions, so QTEController treats the QTE as always suitable.
        /// </summary>
        public List<IQTECondition> Conditions { get; private set; }

        [InspectorShowIf("IsCoinQTE")]
        public ICharacterModifyAction OnAppearAction { get; private set; }
        public QTEButton YesButton { get; private set; }
        public QTEButton NoButton { get; private set; }

        /// <summary>
        /// Reads the Action of both buttons, so YesButton and NoButton must both be set; it is true
        /// when either button uses a QTECoinAction.
        /// </summary>
        public bool IsCoinQTE
        {
            get
            {
                return YesButton.Action is QTEButton.QTECoinAction || NoButton.Action is QTEButton.QTECoinAction;
            }
        }

        public bool UseCustomPrefab { get; private set; }

        [InspectorShowIf("UseCustomPrefab")]
        public AssetRef<QTEDialogWindow> CustomQTEDialogWindow { get; private set; }

        public class QTEButton
        {
            public string TextKey { get; private set; }
            public ICharacterModifyAction Action { get; private set; }

            public IConditionGetter ButtonEnabled { get; private set; }

            /// <summary>
            /// Wraps a button action and, when AddDefaultAction is on, adds the hero's
            /// MakingDecision.DefaultAction before or after it.
            /// </summary>
            public class QTEModifyAction : ICharacterModifyAction
            {
                public bool AddDefaultAction { get; private set; }

                [InspectorShowIf("AddDefaultAction")]
                public bool ExecuteQTEActionFirst { get; private set; }

                public ICharacterModifyAction Action { get; private set; }

                /// <summary>
                /// Yield order by case: AddDefaultAction off gives only Action; on with
                /// ExecuteQTEActionFirst gives Action then the default; on without it gives the
                /// default then Action. The log line runs only when the caller enumerates that far,
                /// because this is an iterator.
                /// </summary>
                public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
                {
                    if (AddDefaultAction)
                    {
                        if (ExecuteQTEActionFirst)
                            yield return Action;

                        LogModule<LogModuleConfigs.Global>.i(
                            "Hero {0} handles default action {1} after making decision.",
                            context.Description.name,
                            context.Instance.MakingDecision.DefaultAction
                        );
                        yield return context.Instance.MakingDecision.DefaultAction;
                    }

                    // Covers the two cases where Action was not yielded first: no default at all,
                    // or the default placed first.
                    if (!AddDefaultAction || !ExecuteQTEActionFirst)
                        yield return Action;
                }
            }

            public class QTECoinAction : ICharacterModifyAction
            {
                public RandomTag randomTag = new RandomTag() { name = "QTE" };
                public CoinAction[] Actions { get; private set; }

                public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
                {
                    throw new System.InvalidOperationException();
                }

                /// <summary>
                /// One outcome of a coin QTE; Success, Action and ContinueAction are plain data
                /// that this class does not use itself.
                /// </summary>
                public class CoinAction : IProbability
                {
                    [SerializeField]
                    private string description;

                    public string Description { get { return LC.T(description);} }

                    public bool Success { get; private set; }

                    [InspectorRange(0, 1)]
                    public float Probability { get; private set; }

                    public ICharacterModifyAction Action { get; private set; }
                    public ICharacterModifyAction ContinueAction { get; private set; }
                }
            }
        }

        /// <summary>
        /// Passes while the QTE has occurred fewer than times times in the chosen history; with the
        /// default times = 1 it may appear only once.
        /// </summary>
        public class Count : IQTECondition
        {
            [SerializeField]
            private bool inWholeWorld;

            [SerializeField]
            private int times = 1;

            public bool IsSuitable(QTE self, QTEController controller)
            {
                // inWholeWorld picks the world-wide history, otherwise the history of the
                // controller doing the check, whose entries all come from that controller's own
                // selections.
                var history = inWholeWorld ? R.game.world.QTEHistory : controller.History;

                var count = history.Count(q => q == self);

                // Example: times = 2 and the history holds this QTE twice gives count 2, so 2 < 2
                // is false and the QTE is rejected.
                var result = count < times;

				if (!result)
				{
					LogModule<LogModuleConfigs.Global>.i(
						"QTE {0} fails because the same QTE occured in {1} for {2} times.",
						self.name,
						inWholeWorld ? "session" : R.game.world.CurrentZone.Shape.config.name,
						count
					);
				}

                return result;
            }
        }

        /// <summary>
        /// Ties eligibility to how often another QTE, qte, has occurred: with except off it needs
        /// at least times occurrences, with except on it needs fewer than times.
        /// </summary>
        public class Depend : IQTECondition
        {
            [SerializeField]
            private QTE qte;

            [SerializeField]
            private bool except;

            [SerializeField]
            private bool inWholeWorld;

            [SerializeField]
            private int times = 1;

            public bool IsSuitable(QTE self, QTEController controller)
            {
                var history = inWholeWorld ? R.game.world.QTEHistory : controller.History;

                var count = history.Count(q => q == qte);
                // Example with times = 1: except off passes only once qte has occurred at least
                // once; except on passes only while qte has never occurred.
                var result = except ? times > count : times <= count;

				if (!result)
				{
					LogModule<LogModuleConfigs.Global>.i(
						"QTE {0} fails because dependent QTE {1} occured in {2} for {3} times.",
						self.name,
						qte.name,
						inWholeWorld ? "session" : R.game.world.CurrentZone.Shape.config.name,
						count
					);
				}

                return result;
            }
        }

        /// <summary>
        /// Delegates eligibility to a general condition getter, read against the current game
        /// session environment.
        /// </summary>
        public class Condition : IQTECondition
        {
            [SerializeField]
            private IConditionGetter getter;

            public bool IsSuitable(QTE self, QTEController controller)
            {
                // A new condition object is created from the getter on each check and only its
                // IsMet value is kept.
                return getter.Create(SingletonComponent<GameSessionControllersAggregator>.Instance.env).IsMet;
            }
        }

        public interface IQTECondition
        {
            bool IsSuitable(QTE self, QTEController controller);
        }
    }
}

/// <summary>
/// Picks one QTE by weighted roll and remembers each pick, so Count and Depend conditions can see
/// it later.
/// </summary>
public class QTEController
{
    [SerializeField]
    private List<Balance.QTE> qteHistory = new List<Balance.QTE>();

    /// <summary>
    /// AsReadOnly wraps the list instead of copying it, so callers see later additions, but only
    /// GetSuitableQTE adds entries.
    /// </summary>
    public ReadOnlyCollection<Balance.QTE> History
    {
        get { return qteHistory.AsReadOnly(); }
    }

    public Balance.QTE GetSuitableQTE(IEnumerable<Balance.QTE> qtes)
    {
        // The query is deferred, so Any below and the foreach loop each run it and evaluate every
        // condition again.
        var suitableQTEs = qtes.Where(qte => qte.Conditions == null || qte.Conditions.All(condition => condition.IsSuitable(qte, this)));

        if (!suitableQTEs.Any())
            return null;

        var probabilities = new List<KeyValuePair<Balance.QTE, float>>();

        // Each entry stores the running total of probabilities up to and including that QTE,
        // giving each QTE the band from the previous total up to its own.
        var accumulatedProbability = 0f;
        foreach (var suitableQte in suitableQTEs)
        {
            accumulatedProbability += suitableQte.Probability;
            probabilities.Add(new KeyValuePair<Balance.QTE, float>(suitableQte, accumulatedProbability));
        }

        var rand = R.game.world.Random.NextFloat();

        // Example: probabilities 0.2 and 0.5 give bands [0, 0.2) and [0.2, 0.7); rand 0.65 picks
        // the second, while rand 0.8 falls in no band. A zero probability gives an empty band, so
        // that QTE is never picked.
        var selected = probabilities.Find(probability => rand >= (probability.Value - probability.Key.Probability) && rand < probability.Value);
        // When no band matches, Find returns a default pair whose Key is null, so nothing is
        // recorded and null is returned, the same as when no QTE passes its conditions.
        if (selected.Key != null)
        {
            qteHistory.Add(selected.Key);
            return selected.Key;
        }
        return null;
    }
}

namespace Balance
{
    /// <summary>
    /// Task definition that holds its timing, requirements, animations, sounds and action hooks,
    /// and checks whether a character may start or continue it.
    /// </summary>
    public class Task : BalanceObject<Task>, IActionContainer, IEffectRestriction, IViewable
    {
		public bool ChangeIconSize = false;

		[SerializeField]
        private ILifeTimeGetter lifeTime;
		public TaskExecuter taskExecuter;
        [SerializeField, InspectorTooltip("Условия для выполнения задачи.")]
        private ITriggerCondition[] startConditions;
        [SerializeField]
        private IEffectRestriction[] effectsRestrictions;

        public Speciality Speciality { get; private set; }

        public bool AtDistance { get; private set; }

        [InspectorShowIf("AtDistance")]
        public bool FollowTarget { get; private set; }

        [InspectorShowIf("AtDistance")]
        public float Distance { get; private set; }

        /// <summary>
        /// Creates a new ILifeTime from the configured getter on every call.
        /// </summary>
        public ILifeTime GetLifeTime()
        {
            return lifeTime.Create();
        }

        [InspectorHideIf("AnomalyTask")]
        public TaskIconTag taskIconTag;

        public bool AnomalyTask { get; private set; }

        public bool BoundLifeTime { get; private set; }

        [InspectorShowIf("BoundLifeTime")]
        public List<Task> BoundTasks { get; private set; }

        /// <summary>
        /// The tooltip says: when checked, cancelling resets progress and returns the items;
        /// otherwise progress is kept and the items stay locked. CanStart relies on the second case
        /// when it skips item checks.
        /// </summary>
        [InspectorTooltip("Если галочка выставлена, то прогресс таски сбрасывается, а предметы возвращаются. Иначе прогресс сохраняется, предметы остаются заблокированными.")]
        public bool ResetWhenCancel { get; private set; }

		public bool Lootable = true;
		public bool CanCancel = true;

		public bool NeedToPutFlashlight { get; private set; }
		[InspectorHideIf("NeedToPutFlashlight")]
		public bool FlashlightLayerOff { get; private set; }

		[InspectorShowIf("NeedToPutFlashlight")]
		[InspectorTooltip("Нужно ли выключать свет когда фонарик оказался на полу?")]
		public bool OffLight { get; set; }

		[InspectorShowIf("NeedToPutFlashlight")]
		[InspectorHeader("Put and take fhalshlight animations.")]
		public KeyValuePair<CharacterPutTakeFlashlightAnimations, CharacterPutTakeFlashlightAnimations> PutFlashlight { get; set; }


		[InspectorTooltip("Нужно ли экипировать какой либо предмет")]
        public bool EquipmentRequired { get; private set; }

        [InspectorShowIf("EquipmentRequired")]
        public bool ShowEquipmentAsItem { get; private set; }

        [InspectorShowIf("EquipmentRequired")]
        public Equipment WhatEquipment { get; private set; }

		[InspectorShowIf("EquipmentRequired")]
        public bool PreventDurabilityConsumption { get; private set; }

		/// <summary>
		/// True only when equipment is required and PreventDurabilityConsumption is on; it controls
		/// whether AnyDurability is shown.
		/// </summary>
		public bool EquipmentWithDurability
        {
            get
            {
                return EquipmentRequired && PreventDurabilityConsumption;
            }
        }

        [InspectorShowIf("EquipmentWithDurability")]
        public bool AnyDurability { get; private set; }

        [InspectorTooltip("Удалить предмет из инвентаря после выполнения таски.")]
        [InspectorShowIf("EquipmentRequired")]
        public bool RemoveOnComplete { get; private set; }

        [InspectorHeader("Interaction animation")]
        public CharacterInteractionAnimationsType InteractionAnimation { get; private set; }

        public bool EquipCustomModels { get; private set; }

        [InspectorShowIf("EquipCustomModels")]
        public List<AnimCustomModels> CustomModels { get; private set; }

		public bool RestrictAnabiosis { get; private set; }

		

		// ----- SOUND -----

		public SoundConfig AnimationSound { get; private set; }

        public bool IsSoundLooped { get; private set; }

		public bool ignoreAnimator { get; private set; }

        public float AnimationSoundDelay { get; private set; }

        public bool ChangePoseAnimation { get; private set; }

        [InspectorShowIf("ChangePoseAnimation")]
		public KeyValuePair<CharacterChangePoseAnimations, CharacterChangePoseAnimations> PoseAnimtaionsPair{ get; set; }

		/// <summary>
		/// Lazily yields the Item of each ItemRequire start condition and skips all other condition
		/// types; it yields nothing when startConditions is null.
		/// </summary>
		public IEnumerable<ItemInstance> RequiredItems
		{
			get
			{
				if(startConditions == null)
					yield break;

				foreach(var cond in startConditions)
				{
					if(cond is ItemRequire)
						yield return (cond as ItemRequire).Item;
				}
			}
		}

        [InspectorTooltip("Действия выполнямые при назначении таски")]
        public ICharacterModifyAction onScheduledAction { get; private set; }
        [InspectorTooltip("Действия выполнямые при отмене назначенной таски, если таска не начала выполняться")]
        public ICharacterModifyAction onScheduledCancel { get; private set; }
        [InspectorTooltip("Действия выполнямые непосредственно перед началом выполнения таски")]
        public ICharacterModifyAction preAction { get; private set; }
		[InspectorTooltip("Действия выполнямые при отмене таски, которую уже начали выполнять")]
		public ICharacterModifyAction onCancelAction { get; private set; }
        [InspectorTooltip("Действия выполнямые при выполнении таски с указанным периодом")]
        public ICharacterModifyAction periodicAction { get; private set; }
        [InspectorTooltip("Период выполнения действий")]
        public double periodicActionRepeatTime { get; private set; }
        public ICharacterModifyAction postAction { get; private set; }

        /// <summary>
        /// The actions the task ends with: postAction, with complex actions opened into the
        /// actions they hold, nested ones included.
        /// </summary>
        public IEnumerable<ICharacterModifyAction> end
        {
            get { return EndActions(postAction); }
        }

        /// <summary>
        /// Recursive: a non-complex action gives itself, null gives nothing, and a ComplexAction is
        /// replaced by its Actions followed by its CustomActions, with either list treated as empty
        /// when null. Example: Complex{Actions=[A, Complex{Actions=[B]}], CustomActions=[C]} gives
        /// A, B, C; the complex wrappers themselves are never returned.
        /// </summary>
        private static IEnumerable<ICharacterModifyAction> EndActions(ICharacterModifyAction action)
        {
            var complex = action as ComplexAction;
            if (complex == null)
                return action == null ? Enumerable.Empty<ICharacterModifyAction>() : new[] { action };
            var inner = (complex.Actions ?? Enumerable.Empty<ICharacterModifyAction>())
                .Concat(complex.CustomActions ?? Enumerable.Empty<ICharacterModifyAction>());
            return inner.SelectMany(EndActions);
        }

        /// <summary>
        /// Returns null whenever EquipmentRequired is off, even when WhatEquipment is set.
        /// </summary>
        public Equipment RequiredEquipmentItem
        {
            get { return EquipmentRequired ? WhatEquipment : null; }
        }

        /// <summary>
        /// Both text keys are built from the asset name, as name + "_caption" and name +
        /// "_description".
        /// </summary>
        public string Caption
        {
            get { return LC.T(name + "_caption"); }
        }

        public string Description
        {
            get { return LC.T(name + "_description"); }
        }

        /// <summary>
        /// Adds a newline and the description only when the description is non-empty; otherwise the
        /// result is the caption alone.
        /// </summary>
        public string FullDescription
        {
            get 
            {
                string result = Caption;
                string desc = Description;
                if (!string.IsNullOrEmpty(desc))
                    result += System.Environment.NewLine + desc;
                return result;
            }
        }

        /// <summary>
        /// Every icon getter below looks up by taskIconTag alone, so changing the tag changes every
        /// icon variant together.
        /// </summary>
        public AnimatedTexture AnimatedIcon
        {
            get { return B.res.GetAnimatedButton(taskIconTag); }
        }

        public Sprite Icon
        {
            get { return B.res.GetTaskIcon(taskIconTag); }
        }

        public Sprite InvertedIcon
        {
            get { return B.res.GetTaskInvertedIcon(taskIconTag); }
        }

        public Sprite DisabledIcon
        {
            get { return B.res.GetTaskDisabledIcon(taskIconTag); }
        }

        public AnimatedTexture EpicIcon
        {
            get { return B.res.GetTaskEpicIcon(taskIconTag); }
        }

		[InspectorShowIf("ChangeIconSize")]
		public float IconScale = 1f;
        [InspectorOrder(1)]
		public bool NotLimitedCount { get; private set; }
		[SerializeField, InspectorShowIf("NotLimitedCount", false), InspectorOrder(2)]
		private int repeatCount = 1;
		/// <summary>
		/// Returns the stored count no matter how NotLimitedCount is set; callers must check
		/// NotLimitedCount themselves.
		/// </summary>
		public int RepeatCount
		{
			get
			{
				return repeatCount;
			}
		}

		/// <summary>
		/// Description of condition,  that prevent to begin the task.
		/// </summary>
		public string GetConditionsMessage(CharacterEntity context, ITaskHolder th)
        {
            // An empty string means either no context or no blocking reason found, the same value
            // the builder gives when every check passes.
            if (context == null)
                return string.Empty;

            // A fallen hero gets one of two messages depending on whether its state is Disappear,
            // and no other reason is reported.
            if (context.Instance.IsFallen)
                return LC.T(context.Instance.CurrentState != CharacterState.StateType.Disappear ? "hero_fallen_description" : "hero_cant_move_description");

            var builder = new System.Text.StringBuilder();

            var equipmentRequired = EquipmentRequired && WhatEquipment != null;

            // Unknown equipment ends the check early unless ShowEquipmentAsItem is on, in which
            // case the equipment block below reports it as a missing item.
            if (equipmentRequired && !R.game.world.squad.KnownEquipment.Contains(WhatEquipment) && !ShowEquipmentAsItem)
                return LC.T("equipment_unknown");

            // A hero who is carrying something gets the drop-body message instead of the general
            // not-allowed one.
            if (!context.IsTaskAllowed(this, th))
            {
                if (context.Instance.Carried == null)
                    return LC.T("this_task_does_not_allowed");
                else
                    return LC.T("CanOnlyDropBody_task_restriction");
            }

            if (context.RestrictedTasks.Contains(this))
            {
                // A restriction key set on the context wins over the generic restricted message.
                var value = context.GetRestrictedTaskKey(this);
                return value != null ? LC.T(value) : LC.T("task_is_restricted");
            }

            //this check goes before others as equipment can not be required, but it must not present in inventory if flag ShowEquipmentAsItem enabled
            if (equipmentRequired)
            {
                var equipCondition = new EquipmentRequire() { Equipment = WhatEquipment, canBeBroken = PreventDurabilityConsumption };
                if (ShowEquipmentAsItem && !equipCondition.CanTrigger(context))
                {
                    builder.AppendFormat(LC.T("EquipmentAsItemRequire_description", WhatEquipment.Caption));
                    // Adds a line break after the equipment message only when at least one start
                    // condition exists and none of them can trigger.
                    if (startConditions != null && startConditions.Length > 0) //print enter 
                        builder.AppendFormat(startConditions.Any(c => c.CanTrigger(context)) ? string.Empty : System.Environment.NewLine);
                }
                else if (!equipCondition.CanTrigger(context))
                {
                    builder.AppendFormat("{0}{1}", equipCondition.ConditionDescription, startConditions != null && startConditions.Length > 0 ? System.Environment.NewLine : string.Empty);
                }
                else if (!context.CanUseItem(equipCondition.Equipment))
                {
                    builder.AppendFormat("{0}{1}", context.RestrictedItems[equipCondition.Equipment].Message, System.Environment.NewLine);
                }
            }

            // Each failing condition adds its description, followed by a newline unless it is the
            // last entry; conditions that pass can still add a message when they are an
            // ItemRequire whose item the character may not use.
            for (int i = 0; startConditions != null && i < startConditions.Length; i++)
            {
                var condition = startConditions[i];
                if (!condition.CanTrigger(context))
                {
                    builder.AppendFormat("{0}{1}", condition.ConditionDescription,
                        i + 1 < startConditions.Length ? System.Environment.NewLine : string.Empty);
                    continue;
                }

                if (condition is ItemRequire && !context.CanUseItem((condition as ItemRequire).Item.item))
                    builder.AppendFormat("{0}{1}", context.RestrictedItems[(condition as ItemRequire).Item.item].Message, (i + 1) < startConditions.Length ? System.Environment.NewLine : string.Empty);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same checks as GetConditionsMessage in a similar order: hero and task restrictions
        /// first, then start conditions, then the required equipment, which must both be present
        /// and usable.
        /// </summary>
        public bool CanStart(CharacterEntity context, ITaskHolder th, ILifeTime time = null)
        {
            if (context.RestrictedTasks.Contains(this) 
                || !context.IsTaskAllowed(this, th) 
                || context.Instance.IsFallen)
                return false;

            // With no start conditions and no effective equipment requirement, the task can start
            // as soon as the checks above pass.
            if ((startConditions == null || startConditions.Length == 0) && (!EquipmentRequired || WhatEquipment == null))
                return true;

            if (startConditions != null)
                for (var i = 0; i < startConditions.Length; ++i)
                {
                    // Non-tool ItemRequire checks are skipped when ResetWhenCancel is off and the
                    // SimpleLifeTime has already run down partly; for example time 10 with
                    // remainTime 4 skips the check. This matches the tooltip's kept-progress case,
                    // where the items stay locked.
                    if (startConditions[i] is ItemRequire && !ResetWhenCancel && !(startConditions[i] as ItemRequire).IsToolWeapon && time is SimpleLifeTime && (time as SimpleLifeTime).remainTime < (time as SimpleLifeTime).time)
                        continue;

                    if (!startConditions[i].CanTrigger(context))
                        return false;

                    if (startConditions[i] is ItemRequire && !context.CanUseItem((startConditions[i] as ItemRequire).Item.item))
                        return false;
                }

            if (EquipmentRequired && WhatEquipment != null)
            {
                var equipCondition = new EquipmentRequire() { Equipment = WhatEquipment, canBeBroken = PreventDurabilityConsumption};
                if (!equipCondition.CanTrigger(context))
                    return false;

                if (!context.CanUseItem(equipCondition.Equipment))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rechecks only the start conditions that have ContinueTrigger set; unlike CanStart it
        /// does not recheck task or item restrictions, or whether the equipment can be used.
        /// </summary>
        public bool CanContinue(CharacterEntity context)
        {
            if ((startConditions == null || startConditions.Length == 0) && (!EquipmentRequired || WhatEquipment == null))
                return true;

            for (int i = 0; startConditions != null && i < startConditions.Length; i++)
                if (startConditions[i].ContinueTrigger && !startConditions[i].CanTrigger(context))
                    return false;

            // Equipment is rechecked only when EquipmentRequired is on and WhatEquipment is
            // set.
            if (EquipmentRequired && WhatEquipment != null)
            {
                var equipCondition = new EquipmentRequire() { Equipment = WhatEquipment, canBeBroken = PreventDurabilityConsumption };
                if (!equipCondition.CanTrigger(context))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True as soon as any restriction in effectsRestrictions restricts the effect; false when
        /// there are none.
        /// </summary>
        public bool IsRestrict(Effect effect, CharacterEntity context)
        {
            if (effectsRestrictions == null || effectsRestrictions.Length == 0)
                return false;

            foreach (var restriction in effectsRestrictions)
                if (restriction.IsRestrict(effect, context))
                    return true;

            return false;
        }

        public bool UseQTE { get; private set; }

        [InspectorShowIf("UseQTE")]
        public List<QTETime> Qtes { get; private set; }

        /// <summary>
        /// A model attached to BoneToAttach during the task; EquipTime and DisarmTime are limited
        /// to 0..1 in the inspector.
        /// </summary>
        public class AnimCustomModels
        {
            [InspectorRange(0f, 1f)]
            public float EquipTime { get; private set; }

            [InspectorRange(0f, 1f)]
            public float DisarmTime { get; private set; }

            public AssetRef<GameObject> Model { get; private set; }

            public string BoneToAttach { get; private set; }

			public bool Offset { get; private set; }
			[InspectorShowIf("Offset")]
			public Vector3 PositionOffset { get; private set; }
			[InspectorShowIf("Offset")]
			public Vector3 RotationOffset { get; private set; }

			public bool EquipItemAnimationRequire { get; private set; }

			[InspectorShowIf("EquipItemAnimationRequire")]
			public KeyValuePair<CharacterEquipDisarmToolAnimations, CharacterEquipDisarmToolAnimations> EquipDisarmPair { get; private set; }
        }

        /// <summary>
        /// Pairs a QTE with a point in the task given as NormalizedTime, limited to 0..1 in the
        /// inspector.
        /// </summary>
        public struct QTETime
        {
            public QTE QTE { get; private set; }

            [InspectorRange(0f, 1f)]
            public double NormalizedTime { get; private set; }
        }

        
    }
}

namespace Balance.TaskGeneration
{
    /// <summary>
    /// Met only when the holder has every tag listed in tags.
    /// </summary>
    public class TaskTagRule : ITaskGenerationRule
    {
        [SerializeField]
        private TaskTag[] tags;

        public bool IsMet(ITaskHolder holder)
        {
            if (holder.taskTags != null)
                return holder.taskTags.Intersect(tags).Count() == tags.Length;

            return false;
        }
    }

    public class FurnitureTagRule : ITaskGenerationRule
    {
        [SerializeField]
        private FurnitureTag[] tags;

        public bool IsMet(ITaskHolder holder)
        {
            LogModule<LogModuleConfigs.Global>.e("Not implemented! [FurnitureTagRule]");
            return false;
        }
    }

    /// <summary>
    /// Met when the holder's room has a tag and that tag is one of tags; a room without a tag never
    /// matches.
    /// </summary>
    public class RoomTagRule : ITaskGenerationRule
    {
        [SerializeField]
        private RoomTag[] tags;

        public bool IsMet(ITaskHolder holder)
        {
            if (holder.room.Tag != null)
                return tags.Contains(holder.room.Tag);

            return false;
        }
    }

    public class FurnitureStateRule : ITaskGenerationRule
    {
        public bool IsMet(ITaskHolder holder)
        {
            LogModule<LogModuleConfigs.Global>.e("Not implemented FurnitureStateRule");
            return false;
        }
    }

    /// <summary>
    /// Regex.IsMatch succeeds on a match anywhere in the name unless the pattern is anchored, so
    /// "desk" matches "big_desk_01"; a null specialName makes it throw ArgumentNullException.
    /// </summary>
    public class FurnitureSpecialNameRule : ITaskGenerationRule
    {
        [SerializeField]
        private string specialName;

        public bool IsMet(ITaskHolder holder)
        {
            return Regex.IsMatch(holder.name, specialName);
        }
    }

    /// <summary>
    /// Met when the base's total room count lies in the inclusive range min..max, which defaults to
    /// 0..1.
    /// </summary>
    public class RoomsCountRule : ITaskGenerationRule
    {
        [SerializeField]
        private int min;

        [SerializeField]
        private int max = 1;

        public bool IsMet(ITaskHolder holder)
        {
            var count = holder.room.Building.ArcticBase.AllRooms.Count();

            return count >= min && count <= max;            
        }
    }

    /// <summary>
    /// Applies the same inclusive room count range as RoomsCountRule, then passes only when a
    /// random roll is greater than the formula's value for that count.
    /// </summary>
    public class RoomsCountFormulaRule : ITaskGenerationRule
    {
        [SerializeField]
        private int min;

        [SerializeField]
        private ValueWithMinMaxFormula formula;

        [SerializeField]
        private int max = 1;

        public bool IsMet(ITaskHolder holder)
        {
            var count = holder.room.Building.ArcticBase.AllRooms.Count();

            if (count < min || count > max)
            {
                return false;
            }

            // The formula's value is the threshold the roll must exceed: the higher the value, the
            // less often the rule is met. Each call draws from the base's Random, so it changes
            // that generator's later results.
            var result = holder.room.Building.ArcticBase.Random.NextDouble() > formula.GetValue(count, min, max);
            return result;
        }
    }
}
