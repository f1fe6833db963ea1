/*
 * Actions that end or undo tasks, plus a few inventory and Madness changes. StopTaskAction ends
 * the given or active task: it forwards cancels for the scheduled and pre actions, then either
 * completes the task (post actions, releasing locked required items) or cancels it (cancel action,
 * returning items), and finally clears the task state and any item-driven task.
 * OnScheduledStopTaskAction undoes what OnScheduledTaskAction reserved. TakeBuddyJacket moves
 * another character's inventory and outerwear to this one, while RemoveRandomMadness and
 * AddMadness change Madness effects using MadnessManagerConfig.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UniLinq;

namespace Balance
{
    [InspectorDropdownName(null)]
    public class OnScheduledStopTaskAction : ICharacterModifyAction
    {
        /// <summary>
        /// When true, required items are not returned on unscheduling.
        /// </summary>
        private bool spendItemsAnyway;
        private TaskInstance task;

        public OnScheduledStopTaskAction(TaskInstance task, bool spendItemsAnyway)
        {
            this.task = task;
            this.spendItemsAnyway = spendItemsAnyway;
        }

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            if (task == null)
            {
                yield break;
            }

            // The detach is yielded first, mirroring the attach that OnScheduledTaskAction yields.
            if (task.task.RequiredEquipmentItem != null)
            {
                DetachEquipmentAction detach = new DetachEquipmentAction();
                detach.Equipment = task.task.RequiredEquipmentItem;
                yield return detach;
            }

            // If the scheduled action supports cancelling, its cancel sub-actions are forwarded in
            // order.
            var ca = task.task.onScheduledAction as ICharacterModifyActionCancel;
            if (ca != null)
            {
                foreach (var subAction in ca.Cancel(context))
                {
                    yield return subAction;
                }
            }

            // This is the same activeTime == 0 check as on the scheduling side, so items and
            // onScheduledCancel are handled only in the case where scheduling had locked the
            // items.
            if (spendItemsAnyway == false && task.lifeTime.activeTime == 0)
            {
                IEnumerable<ItemInstance> items = task.task.RequiredItems;
                foreach (ItemInstance i in items)
                {
                    ItemInstance item = context.Items[i, false];
                    context.Items.ReturnItems(item, context);
                }

                ICharacterModifyActionCancel cancelScheduled = task.task.onScheduledCancel as ICharacterModifyActionCancel;
                if (cancelScheduled != null)
                {
                    foreach (var subAction in cancelScheduled.Cancel(context))
                    {
                        yield return subAction;
                    }
                }
            }

            // Runs after the yielded sub-actions, once the caller resumes, and clears the block
            // set at scheduling.
            task.IsTaskHolderBlocked = false;

            // The tool weapon is detached on every path past the null check.
            context.Ammo.DetachToolWeapon();
        }
    }

    public class TakeBuddyJacket : ICharacterModifyAction
    {
        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            var self = context;
            // The other character is the holder of the active task. If that holder is not a
            // CharacterEntity, nothing happens.
            CharacterEntity other = self.ActiveTask.TaskHolder as CharacterEntity;
            if (other == null)
            {
                yield break;
            }
            // The tooltip lists the other character's items plus its outerwear, as NewItems builds
            // them.
            FindLootTooltip.ShowTooltip(self, NewItems(context, other));
            other.Ammo.DetachOuterwear(self.Items);
            // The transfer is skipped when both characters share the same inventory object,
            // because adding to it and then calling RemoveAll would empty it.
            if (other.Items != context.Items)
            {
                foreach (var item in other.Items.ReadableItems)
                {
                    context.Items.AddItems(item, true);
                }
                other.Items.RemoveAll();
            }
        }

        /// <summary>
        /// Lazy iterator. It yields the other character's readable items unless both inventories
        /// are the same object, then one unit of the current outerwear if there is any.
        /// </summary>
        private IEnumerable<ItemInstance> NewItems(CharacterEntity self, CharacterEntity other)
        {
            if (self.Items != other.Items)
            {
                foreach (var item in other.Items.ReadableItems)
                {
                    yield return item;
                }
            }

            if (other.Ammo.CurrentOuterwear != null)
            {
                yield return new ItemInstance(other.Ammo.CurrentOuterwear, 1);
            }
        }
    }

    public class RemoveRandomMadness : ICharacterModifyAction
    {
        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            // Only effects whose definition is a Madness are candidates. If none is chosen,
            // nothing is yielded.
            IEnumerable<EffectInstance> allMads = context.Effects.Where(e => e.effect is Madness);
            EffectInstance toRemove = allMads.ToList().RandomChoice(context.random);
            if (toRemove == null)
            {
                yield break;
            }
            yield return new RemoveEffect(toRemove.effect);
        }
    }

    public class AddMadness : ICharacterModifyAction
    {
        [UnityEngine.SerializeField] private bool anyway;

        [FullInspector.InspectorShowIf("anyway"), UnityEngine.SerializeField] private Madness[] madnesses;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            // Madness settings come from the world generation config.
            MadnessManagerConfig mm = B.worldGeneration.MadnessManager;
            Madness chosenMadness;

            if (anyway)
            {
                // With anyway set, each listed madness must have exactly one config in
                // AllMadnesses, since Single throws on none or several.
                IEnumerable<MadnessManagerConfig.MadnessConfig> configs =
                    madnesses.Select(m => mm.AllMadnesses.Single(mc => mc.madness == m));

                // Madnesses the character already has are excluded, then one is picked using each
                // config's GetProbability as its weight. A null pick ends the action.
                MadnessManagerConfig.MadnessConfig chosenConfig =
                    configs.Where(m => context.HasEffect(m.madness) == false)
                           .RandomChoiceProbability(context.random, m => m.GetProbability(context));
                
                if (chosenConfig == null)
                {
                    yield break;
                }
                
                // Madnesses named by the chosen config's RestrictMadnessByOther entries are
                // handled directly through HandleAction rather than yielded, before the count
                // check below.
                IEnumerable<Madness> restrictions =
                    chosenConfig.restrictions.OfType<RestrictMadnessByOther>().SelectMany(r => r.list);
                foreach (Madness restriction in restrictions)
                {
                    context.HandleAction(new RemoveEffect(restriction));
                }
                
                // This is a lazy query, so Count and RandomChoice read the effects at the moment
                // they run. Example: with MaxMadnessCount 2 and two madnesses counted, 2 >= 2
                // holds, and a RemoveEffect for one of them is handled before the AddEffect is
                // yielded.
                IEnumerable<Madness> heroMadnesses = context.Effects.Select(e => e.effect).OfType<Madness>();

                if (heroMadnesses.Count() >= context.Description.MaxMadnessCount)
                {
                    context.HandleAction(new RemoveEffect(heroMadnesses.RandomChoice(context.random)));
                }
                chosenMadness = chosenConfig.madness;
            }
            else
            {
                // Without anyway, the manager picks the madness, and a null result adds nothing.
                chosenMadness = mm.ChooseRandomMadness(context);
            }

            
            if (chosenMadness != null)
            {
                yield return new AddEffect(chosenMadness);
            }
        }
    }

    [InspectorDropdownName("StopTaskAction")]
    public class StopTaskAction : ICharacterModifyAction
    {
        /// <summary>
        /// Per their attributes, both flags are set only in the inspector. resetLifeTimeAnyway
        /// resets the task lifetime after stopping, and spendItemsAnyway skips returning required
        /// items and the item-task item.
        /// </summary>
        [UnityEngine.SerializeField, Obsolete("Field should be set via inspector only! Normal routine is in CharacterEntity->UpdateTime->currentTask.TryRestartTask.")] private bool resetLifeTimeAnyway;
        [UnityEngine.SerializeField, Obsolete("Field should be set via inspector only! Normal routine is in StopTaskAction and OnScheduledStopTaskAction.")] private bool spendItemsAnyway;
        /// <summary>
        /// Null means stop the character's active task. The field is null again at every exit after
        /// that fallback, so a reused instance falls back to ActiveTask once more.
        /// </summary>
        private TaskInstance task;

        public StopTaskAction()
        {
            //needs for FI
        }

        public StopTaskAction(TaskInstance task)
        {
            this.task = task;
        }

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            if (task == null)
            {
                task = context.ActiveTask;
            }
            if (task == null)
            {
                // With no task at all, only the potential task and any item-driven task are
                // cleared; that item goes back to the inventory unless spendItemsAnyway is set.
                context.PotentialTask = null;
                StopItemTask(context, false);
                yield break;
            }

            // Cancels for onScheduledAction and preAction are yielded before the match check, so
            // they run even when the task turns out not to be the active one.
            ICharacterModifyActionCancel sa = task.task.onScheduledAction as ICharacterModifyActionCancel;
            if (sa != null)
            {
                foreach (var subAction in sa.Cancel(context))
                {
                    yield return subAction;
                }
            }

            ICharacterModifyActionCancel ca = task.task.preAction as ICharacterModifyActionCancel;
            if (ca != null)
            {
                foreach (var subAction in ca.Cancel(context))
                {
                    yield return subAction;
                }
            }

            // A task other than the active one is only logged; none of the stop bookkeeping below
            // runs for it.
            if (context.ActiveTask != task)
            {
                LogModule<LogModuleConfigs.Global>.e(
                    "Task not matched. In context {0}, but stop {1}. Maybe equipment was broken?",
                    context.ActiveTask != null ? context.ActiveTask.task.name : "(NULL)", task != null ? task.task.name : "(NULL)");
                task = null;
                yield break;
            }

            if (task.IsCompleted)
            {

                // On completion, the equipment detach carries the task's RemoveOnComplete flag.
                if (task.task.RequiredEquipmentItem != null)
                {
                    yield return GetDetachEquipment(task, task.task.RemoveOnComplete);
                }

                // Post actions are skipped while the instance is making a decision, matching how
                // StartTaskAction skips preAction.
                if (context.Instance.MakingDecision == null)
                {
                    yield return task.CustomPostAction;
                    yield return task.task.postAction;
                }
                
                // Only for tasks with ResetWhenCancel, each lock context of each required item is
                // released, and the unlock uses up the item when it is a ConsumableItem.
                if (task.task.ResetWhenCancel)
                {
                    if (task.task.RequiredItems != null)
                    {
                        foreach (ItemInstance i in task.task.RequiredItems)
                        {
                            foreach (ItemLock l in context.GetLockContexts(i))
                            {
                                ItemInstance item = context.Items[(IItemLock)l];
                                bool use = i.item is ConsumableItem;
                                item.Unlock(l, use);
                            }
                        }
                    }
                }

                if (task.OnCompleteAction != null)
                {
                    task.OnCompleteAction();
                }

                LogModule<LogModuleConfigs.Global>.i("{0} finished task {1} on {2}.", context.Description.name, task.task.name,
                    task.TaskHolder == null ? "(null)" : task.TaskHolder.caption);
            }
            else
            {
                // On cancel, the detach always gets RemoveItem false, because GetDetachEquipment's
                // default is used.
                if (task.task.RequiredEquipmentItem != null)
                {
                    yield return GetDetachEquipment(task);
                }
                yield return task.task.onCancelAction;

                if (spendItemsAnyway == false)
                {
                    // Items go back to the inventory only for tasks with ResetWhenCancel, and
                    // never when spendItemsAnyway is set.
                    if (task.task.ResetWhenCancel && task.task.RequiredItems != null)
                    {
                        IEnumerable<ItemInstance> items = task.task.RequiredItems;
                        foreach (ItemInstance i in items)
                        {
                            ItemInstance item = context.Items[i, false];
                            context.Items.ReturnItems(item, context);
                        }
                    }
                }
                LogModule<LogModuleConfigs.Global>.i("{0} cancelled task {1} on {2}.", context.Description.name, task.task.name,
                    task.TaskHolder == null ? "(null)" : task.TaskHolder.caption);
            }
            // The item-driven task's item counts as used only when the task completed.
            StopItemTask(context, task.IsCompleted);

            // Reached only when ActiveTask equals the non-null task, so this dereference is valid;
            // it has to come before ActiveTask is set to null.
            context.ActiveTask.PotenialInProgress = false;
            context.ActiveTask = null;

            // The potential task is reset with the same spendItemsAnyway flag.
            context.ResetPotentialTask(spendItemsAnyway);
            task.IsTaskHolderBlocked = false;
            task.Stop();
            R.game.progress.OnTaskChanged(task);

            // The optional lifetime reset runs after Stop and after the progress notification.
            if (resetLifeTimeAnyway)
            {
                task.lifeTime.Reset();
            }
            task = null;
        }

        /// <summary>
        /// removeOnComplete defaults to false, so only the completion path passes the task's
        /// RemoveOnComplete through.
        /// </summary>
        private DetachEquipmentAction GetDetachEquipment(TaskInstance taskIns, bool removeOnComplete = false)
        {
            DetachEquipmentAction detach = new DetachEquipmentAction();
            detach.Equipment = taskIns.task.RequiredEquipmentItem;
            detach.RemoveItem = removeOnComplete;
            return detach;
        }

        /// <summary>
        /// ItemTasks holds an item per character, and without an entry nothing is done. With one,
        /// the stopped task is removed from the character's tasks, the entry is dropped and the
        /// locator is rebuilt. A completed task reports the item as used; otherwise one unit is
        /// added back, unless spendItemsAnyway is set.
        /// </summary>
        private void StopItemTask(CharacterEntity context, bool use)
        {
            var c = context;
            ItemInstance usedItem;
            if (!c.Items.ItemTasks.TryGetValue(c, out usedItem))
            {
                return;
            }
            c.Tasks.Remove(task);
            c.Items.ItemTasks.Remove(c);
            c.Instance.Locator.RebuildTasks(c.Tasks);
            if (use)
            {
                c.OnUseItem(usedItem);
            }
            else if (spendItemsAnyway == false)
            {
                context.Items.AddItems(new ItemInstance(usedItem.item, 1), false);
            }
        }
    }
}
