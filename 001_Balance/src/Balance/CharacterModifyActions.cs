/*
 * Serializable ICharacterModifyAction types that change a character, the holder of its active
 * task, the world, the camera or effects. Handle is an iterator, so nothing runs until the caller
 * enumerates it. An action that yields (ChangeCurrentEquipmentDurability) hands follow-up actions
 * back to that caller instead of running them itself. Several actions first need the character to
 * have an active task with a task holder; when it is missing they log an error and stop. Inspector
 * attributes pick which fields are shown for each mode, and cancelable actions also implement
 * ICharacterModifyActionCancel.
 */
using System.Linq;
using Balance;
using FullInspector;
using UnityEngine;

namespace Balance
{
	/// <summary>
	/// Runs the configured task action on the holder of the character's active task and yields
	/// nothing further.
	/// </summary>
	public class CurrentTaskHolderAction : ICharacterModifyAction
	{
		public ITaskAction action;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			if (context.ActiveTask == null) {
				LogModule<LogModuleConfigs.Global>.e("Character has no active task");
				yield break;
			}
			if (context.ActiveTask.TaskHolder == null) {
				LogModule<LogModuleConfigs.Global>.e("Current task has no task holder");
				yield break;
			}
			action.Action(context.ActiveTask.TaskHolder);
		}
	}

	/// <summary>
	/// Opens the tools window for the active task's holder, with the character as the second
	/// target; the three flag arguments are fixed by this action.
	/// </summary>
	public class CharacterShowToolsWindow : ICharacterModifyAction
	{
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			if (context.ActiveTask == null) {
				LogModule<LogModuleConfigs.Global>.e("Character has no active task");
				yield break;
			}
			if (context.ActiveTask.TaskHolder == null) {
				LogModule<LogModuleConfigs.Global>.e("Current task has no task holder");
				yield break;
			}
			SceneObj<GamePanel>.SceneInstance.ShowToolsWindow(true, context.ActiveTask.TaskHolder, context, true, false);
		}
	}

	/// <summary>
	/// Runs a task action on one of three targets, checked in order: the active task's holder, then
	/// the character itself, then every holder the selector picks from all world props.
	/// </summary>
	public class Bridge_CharacterModifyAction_TaskAction : ICharacterModifyAction
	{
		public bool applyToCurrentCharacterTaskTarget = true;

		[InspectorComment("This action will be applied for each task holder selected by selector")] 
		public ITaskAction action;

		/// <summary>
		/// Hidden when applyToCurrentCharacterTaskTarget is set, because that flag is checked first
		/// and wins.
		/// </summary>
		[InspectorHideIf("applyToCurrentCharacterTaskTarget")]
		public bool applyToCurrentCharacter;

		[InspectorHideIf("HideSelector")]
		public ITaskHolderSelector selector;

		/// <summary>
		/// The selector is only read in the third mode, so it is hidden as soon as either earlier
		/// flag is set.
		/// </summary>
		private bool HideSelector
		{
			get { return applyToCurrentCharacterTaskTarget || applyToCurrentCharacter; }
		}

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			if (applyToCurrentCharacterTaskTarget) {
				if (context.ActiveTask == null) {
					LogModule<LogModuleConfigs.Global>.e("Character has no active task");
					yield break;
				}
				if (context.ActiveTask.TaskHolder == null) {
					LogModule<LogModuleConfigs.Global>.e("Current task has no task holder");
					yield break;
				}
				action.Action(context.ActiveTask.TaskHolder);
			}
			else if (applyToCurrentCharacter) {
				action.Action(context);
			}
			else {
				// The selector receives the world's full prop-holder list and narrows it. The
				// action runs once per returned holder, and not at all when none are returned.
				var holders = selector.GetTaskHolders(R.game.env.world.AllPropsAsHolders);
				holders.ForEach(h => action.Action(h));
			}
		}
	}

	/// <summary>
	/// Centers the camera on the character's scene instance.
	/// </summary>
	public class FocusCameraOnCharacter : ICharacterModifyAction
	{
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			InputController.CenterCameraOnCharacter(context.Instance);
			yield break;
		}
	}

	public class SelectCharacter : ICharacterModifyAction
	{
		public bool withSound;
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// Only a Hero instance can be selected; for any other character this action does
			// nothing.
			if (context.Instance is Hero)
				InputController.CharacterSelected(context.Instance as Hero, withSound, false);
			yield break;
		}
	}

	/// <summary>
	/// Adds the effect description to the character's camera effect collection, or removes it when
	/// remove is set.
	/// </summary>
	public class CameraEffect : ICharacterModifyAction
	{
		public ComponentEffectDescription effect;
		public bool remove;
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			var character = context;
			if (remove) {
				character.cameraEffect.Remove(effect);
			}
			else {
				character.cameraEffect.Add(effect);
			}
			yield break;
		}
	}

	public class CameraBoneShaker : ICharacterModifyAction
	{
		public bool remove;
		public string bone;
		public bool disableCameraDrag;
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			var character = context;
			// Written in both modes, so a remove also sets camera dragging to this action's flag.
			character.disableCameraDrag = disableCameraDrag;
			if (remove) {
				character.focusCameraOnBone = null;
			}
			else {
				// Searches the whole hierarchy below the character's transform for the named bone
				// and makes its game object the camera focus.
				character.focusCameraOnBone = context.Instance.gameObject.transform.FindChildRecursively(bone).gameObject;
			}
			yield break;
		}
	}

	/// <summary>
	/// Same as CameraEffect, but for the character's audio effect collection.
	/// </summary>
	public class AudioEffect : ICharacterModifyAction
	{
		public ComponentEffectDescription effect;
		public bool remove;
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			var character = context;
			if (remove) {
				character.audioEffect.Remove(effect);
			}
			else {
				character.audioEffect.Add(effect);
			}
			yield break;
		}
	}

	/// <summary>
	/// Applies a story event action to the game environment; the character passed in is not used.
	/// </summary>
	public class Bridge_CharacterModifyAction_StoryEventAction : ICharacterModifyAction
	{
		public IStoryEventAction action;
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			action.Apply(R.game.env);
			yield break;
		}
	}
	
	public class EnableAllEffect : ICharacterModifyAction
	{
		[SerializeField]
		bool allEffects;

		[SerializeField, InspectorHideIf("allEffects")]
		Effect[] effects;

		/// <summary>
		/// With allEffects every disabled effect is enabled; otherwise only the listed ones.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// ToList fixes the selection before the loop moves effects out of the disabled set and
			// back into the active list.
			var characterEffects = context.DisabledEffects().Where(x => allEffects || effects.Contains(x.effect)).ToList();
			foreach (var effect in characterEffects)
			{
				context.RemoveDisabledEffect(effect);
				context.Effects.Add(effect);
			}

			yield break;
		}
	}


	public class DisableEffects : ICharacterModifyAction
	{
		[SerializeField]
		bool allEffects;

		[SerializeField, InspectorHideIf("allEffects")]
		Effect[] effects;

		[SerializeField]
		bool affectUI;

		[SerializeField, InspectorShowIf("allEffects")]
		bool onlyMadnesses;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// With allEffects, every effect is picked, or only Madness effects when onlyMadnesses
			// is set; otherwise only effects whose definition is in the list. FindAll builds a new
			// list, so removing from context.Effects inside the loop does not disturb it.
			var characterEffects = context.Effects.FindAll(effect => allEffects
				? onlyMadnesses ? effect.effect is Madness : true
				: effects.Contains(effect.effect));
			foreach (var effect in characterEffects)
			{
				context.Effects.Remove(effect);
				context.AddDisabledEffect(effect, affectUI);
			}

			yield break;
		}
	}

	/// <summary>
	/// Stacks an effect the character already has, or adds it as a new effect when the character
	/// has none of that kind.
	/// </summary>
	public class AddEffect : ICharacterModifyAction
	{
		[SerializeField]
		Effect add;

		public AddEffect(Effect add)
		{
			this.add = add;
		}

		/// <summary>
		/// Set only by the EffectInstance constructor. When present, its modules are applied to a
		/// stacked effect, and the instance itself is added instead of the bare definition.
		/// </summary>
		EffectInstance effectInstance;

		public AddEffect(EffectInstance effectInstance)
		{
			this.effectInstance = effectInstance;
			add = effectInstance.effect;
		}

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			var effects = context.Effects.FindAll(e => e.effect == add);
			foreach (var effect in effects) {

				// Additive effects go up by one per call; non-additive ones keep their value and
				// are only clamped.
				effect.value += effect.effect.isAdditive ? 1 : 0;

				// Clamps to the top: with valueMax 5 the value stays at most 5, or at most 4 when
				// the max is not inclusive.
				if (effect.value > effect.effect.valueMax ||
					effect.value == effect.effect.valueMax && !effect.effect.valueMaxIncludes) {
					effect.value = effect.effect.valueMax - (effect.effect.valueMaxIncludes ? 0 : 1);
				}

				// Of the supplied instance's modules, only UnCancelableModule ones are applied to
				// the existing effect.
				if (effectInstance != null)
					foreach (var e in effectInstance.modules)
						if (e is UnCancelableModule)
							effect.Apply(e);

				// Because of this yield break, only the first matching effect is stacked, and
				// nothing new is added whenever a match exists.
				yield break;
				
			}

			// Reached only when the character had no effect of this kind.
			if(effectInstance != null)
				context.AddEffect(effectInstance);
			else 
				context.AddEffect(add);
		}
	}

	/// <summary>
	/// Writes each configured addiction into the character's AddictionItems, keyed by its item.
	/// </summary>
	[InspectorDropdownName("Add Item Addiction")]
	public class AddItemAddiction: ICharacterModifyAction
	{
		[SerializeField]
		ItemAddictionInfo[] addictions;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			foreach (var addiction in addictions) {
				// An addiction the character already has for this item is replaced; its timer runs
				// on.
				context.AddictionItems[addiction.item] = addiction;
			}
			yield break;
		}
	}

	/// <summary>
	/// Begins a stat modifier on the character's stats, or on the active task's holder when
	/// applyOnHolder is set.
	/// </summary>
	public class AddStatModifier: ICharacterModifyAction
	{
		[SerializeField]
		private IStatModifier statModifier;

		[SerializeField, InspectorTooltip("Применить ли изменение на персонажа, на котором висит таска вместо того, кто её выполняет.")]
		private bool applyOnHolder;

		public AddStatModifier()
		{
		}

		public AddStatModifier(IStatModifier statModifier)
		{
			this.statModifier = statModifier;
		}

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			if (applyOnHolder) {
				// This branch reads ActiveTask without a null check, so applyOnHolder needs the
				// character to have an active task. A holder that is not a character stops the
				// action.
				var holder = context.ActiveTask.TaskHolder as CharacterEntity;
				if (holder == null) {
					LogModule<LogModuleConfigs.Global>.e("Task {0} attached to a non-character entity! Task skipped.", context.ActiveTask.task.name);
					yield break;
				}
				context = holder;
			}
			statModifier.OnBeginChange(context.stats);
			// Only the begin change is applied. A modifier that reports update changes is logged
			// as an error after that change has already taken effect.
			if (statModifier.HasUpdateChanges) LogModule<LogModuleConfigs.Global>.e("Can't use update changes");
		}
	}

	/// <summary>
	/// Applies a fixed list of stat values to the character or, with applyOnHolder, to the active
	/// task's holder. That branch has the same active-task need as AddStatModifier.
	/// </summary>
	public class ChangeStats : ICharacterModifyAction
	{
		[SerializeField]
		StatValue[] changes;

		public StatValue[] Changes
		{
			get { return changes; }
		}

		[SerializeField, InspectorTooltip("Применить ли изменение на персонажа, на котором висит таска вместо того, кто её выполняет.")]
		private bool applyOnHolder;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{

			if (applyOnHolder) {
				var holder = context.ActiveTask.TaskHolder as CharacterEntity;
				if (holder == null) {
					LogModule<LogModuleConfigs.Global>.e("Task {0} attached to a non-character entity! Task skipped.", context.ActiveTask.task.name);
					yield break;
				}
				context = holder;
			}

			// Each change is applied once, with a multiplier of 1.
			foreach (var stat in changes) {
				stat.ApplyToStat(context.stats, 1);
			}
		}
	}

	/// <summary>
	/// Adds valueDelta to the current zone's anomaly value; a negative delta lowers it, and the
	/// character is not used.
	/// </summary>
	[InspectorDropdownName("Change Anomality")]
	public class ChangeAnomality: ICharacterModifyAction
	{
		[SerializeField]
		float valueDelta;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			R.game.world.CurrentZone.Anomaly.Value += valueDelta;
			yield break;
		}
	}

	/// <summary>
	/// Adds valueDelta to the current zone's anomaly grow speed.
	/// </summary>
	[InspectorDropdownName("Change Anomality Grow Speed")]
	public class ChangeAnomalityGrowSpeed: ICharacterModifyAction
	{
		[SerializeField]
		float valueDelta;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			R.game.world.CurrentZone.Anomaly.GrowSpeed += valueDelta;
			yield break;
		}
	}

	[InspectorDropdownName("Change Camera Zoom")]
	public class ChangeCameraZoom: ICharacterModifyAction
	{
		public float zoom;
		public bool changeRect;

		[InspectorShowIf("changeRect")]
		public bool defaultRect;

		[InspectorShowIf("changeRect")]
		public Rect rect;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// Zoom is always set; the camera rect is only touched when changeRect is on.
			context.CameraZoom = zoom;
			if (changeRect) {
				context.CameraRect = rect;
				// With defaultRect, the rect is still stored but marked as not in use, so
				// ChangeCameraRect becomes false.
				context.ChangeCameraRect = !defaultRect;
			}
			yield break;
		}
	}

	[InspectorDropdownName("Change Current Equipment Durability")]
	public class ChangeCurrentEquipmentDurability: ICharacterModifyAction
	{
		public double deltaPercent;
		/// <summary>
		/// Set only through the constructor. With the default false, a tool that breaks also stops
		/// the current task.
		/// </summary>
		bool continueTaskAfterBreak;

		public ChangeCurrentEquipmentDurability(double dp, bool continueTaskAfterBreak = false)
		{
			deltaPercent = dp;
			this.continueTaskAfterBreak = continueTaskAfterBreak;
		}

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			if (context.Ammo.ToolItem == null) {
				LogModule<LogModuleConfigs.Global>.e("Can't change durability: no equipped items.");
				yield break;
			}

			double multiplier = 1;
			// The multiplier stays 1 when the description has no table. When the table lacks this
			// item, TryGetValue zeroes the out value, so it is set back to 1. Example: a
			// deltaPercent of -5 with a multiplier of 2 lowers durability by 10.
			if (context.Description.DurabilityMultipliers != null && !context.Description.DurabilityMultipliers.TryGetValue(context.Ammo.ToolItem.item, out multiplier))
				multiplier = 1;

			context.Ammo.ToolItem.Durability += deltaPercent * multiplier;

			// Any durability at or below Mathf.Epsilon counts as broken and is clamped to exactly
			// 0.
			if (context.Ammo.ToolItem.Durability <= Mathf.Epsilon) {
				// Ломаем шмотку
				context.Ammo.ToolItem.Durability = 0;

				// Uses the item's own broken tooltip when it has one, else the generic localized
				// key.
				GamePanelLog.PrintLocalized(context.Ammo.ToolItem.item.CustomBrokenTooltip ? context.Ammo.ToolItem.item.BrokenTooltip : "item_break_while_task");

				FindLootTooltip.ShowTooltip(context, context.Ammo.ToolItem.item.CustomBrokenIcon ? context.Ammo.ToolItem.item.BrokenIcon.asset : B.gameSettings.visual.GameIcons.brokenTool);
				SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.toolBrokenSound);
				// Hands the item's on-break action back to the caller, then a StopTaskAction
				// unless continueTaskAfterBreak is set.
				yield return context.Ammo.ToolItem.item.OnBreakEquipment;

				if (!continueTaskAfterBreak)
					yield return new StopTaskAction();
			}
		}
	}

	[InspectorDropdownName("Change effect update speed (Cancelable)")]
	public class ChangeEffectUpdateSpeedAction: ICharacterModifyAction, ICharacterModifyActionCancel
	{
		[SerializeField]
		bool byTag;

		[SerializeField, InspectorShowIf("byTag")]
		EffectTag[] tags;

		[SerializeField, InspectorHideIf("byTag")]
		Effect forEffect;

		[SerializeField]
		double modifier = 1;

		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
		{
			// byTag matches effects that carry every listed tag, because the intersection count
			// must equal tags.Length. For example, tags A and B match an effect tagged A, B, C,
			// but not one tagged only A. Without byTag, only effects of forEffect match.
			var effects = context.Effects.FindAll(x => byTag ? tags.Intersect(x.effect.tags).Count() == tags.Length : x.effect == forEffect);
			foreach (var effect in effects) {
				effect.ChangeUpdateSpeedModifier(modifier, false);
			}
			yield break;
		}

		/// <summary>
		/// Uses the same selection and passes true instead of false. It only reaches effects that
		/// still match when Cancel runs.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ICharacterModifyAction> Cancel(CharacterEntity context)
		{
			var effects = context.Effects.FindAll(x => byTag ? tags.Intersect(x.effect.tags).Count() == tags.Length : x.effect == forEffect);
			foreach (var effect in effects) {
				effect.ChangeUpdateSpeedModifier(modifier, true);
			}
			yield break;
		}
	}
}
