/*
 * Actions that start, schedule and reshape a character's tasks, plus a model swap. StartTask finds
 * a matching button among selected task holders and clicks it. StartTaskAction makes a task active
 * after stopping the current one. OnScheduledTaskAction reserves equipment, items and the holder
 * when a task is queued, and OnScheduledStopTaskAction mirrors it. PhantomTasksAction adds or
 * removes tasks on the character's own list. Because each Handle is an iterator, statements after
 * a yield run only when the caller resumes enumeration.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UniLinq;

namespace Balance
{
    public class StartTask :  ICharacterModifyAction
    {
        [InspectorComment(CommentType.Warning, "Warning! May affect performance because of TaskLocator rebuilding.")]
        public Task[] tasks;

        public ITaskHolderSelector selector;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            IEnumerable<ITaskHolder> holders = selector.GetTaskHolders(R.game.env.world.AllPropsAsHolders);
            // Every selected holder rebuilds its locator first, so TaskButtons reflect current
            // tasks before matching; this is the cost the inspector warning refers to.
            holders.ForEach(h => h.Locator.RebuildTasks());

            // Keeps buttons whose current task is one of the configured tasks. The query is lazy
            // and is evaluated once by Any and again by First.
            IEnumerable<TaskLocatorButton> suitableTasks =
                holders.SelectMany(h => h.Locator.TaskButtons.Where(b => tasks.Contains(b.CurrentTask.task)));
            
            if (suitableTasks.Any() == false)
            {
                LogModule<LogModuleConfigs.Global>.e("Can't start task: no suitable tasks found.");
                yield break;
            }

            // Only the first match is started. If the instance is not a Hero, the as cast passes
            // null.
            suitableTasks.First().Click(context.Instance as Hero, false);
        }
    }

    [InspectorDropdownName(null)]
    public class StartTaskAction : ICharacterModifyAction
    {
        private TaskInstance task;

        public StartTaskAction(TaskInstance task)
        {
            this.task = task;
        }

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            if (context.ActiveTask != null)
            {
                // The stop is yielded before the new task is assigned, so the old task is still
                // ActiveTask when StopTaskAction compares against it; otherwise that action would
                // only log a mismatch.
                yield return new StopTaskAction(context.ActiveTask); 
            }
            LogModule<LogModuleConfigs.Global>.i("{0} started task {1} on {2}.", context.Description.name, task.task.name, task.TaskHolder == null ? "(null)" : task.TaskHolder.caption);
            context.ActiveTask = task;
            context.ActiveTask.ProcessQTEs(context);
            // preAction is yielded only when the instance is not making a decision. Start and
            // OnTaskChanged below run after the caller resumes past that yield.
            if (context.Instance.MakingDecision == null)
            {
                yield return task.task.preAction; 
            }
            context.ActiveTask.Start(context);
            R.game.progress.OnTaskChanged(task);
        }
    }

    [InspectorDropdownName(null)]
    public class OnScheduledTaskAction : ICharacterModifyAction
    {
        private TaskInstance task;

        public OnScheduledTaskAction(TaskInstance task)
        {
            this.task = task;
        }

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            if (task.task.RequiredEquipmentItem != null)
            {
                yield return new AttachEquipmentAction(task.task.RequiredEquipmentItem, task.task.AnyDurability); 
            }

            // Items are locked only while the task has no active time yet.
            // OnScheduledStopTaskAction returns them under the same activeTime condition.
            if (task.task.RequiredItems != null && task.lifeTime.activeTime == 0)
            {
                var lockItems = new LockItemAction();
                lockItems.items = task.task.RequiredItems.ToArray();
                yield return lockItems;
            }
            // Stays set until OnScheduledStopTaskAction or StopTaskAction clears it.
            task.IsTaskHolderBlocked = true;
            LogModule<LogModuleConfigs.Global>.i("{0} scheduled task {1} on prop {2}", context.Description.name, task.task.name, task.TaskHolder != null ? task.TaskHolder.caption : "(null)");
            yield return task.task.onScheduledAction;
        }
    }

    [InspectorDropdownName("PhantomTasksAction")]
    public class PhantomTasksAction : ICharacterModifyAction
    {
        [UnityEngine.SerializeField] private Task[] phantomTasks;

        [UnityEngine.SerializeField] private bool remove;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            foreach (Task taskTem in phantomTasks)
            {
                if (remove)
                {
                    // Removal drops only the first instance of that task. Adding is skipped when
                    // an instance already exists, so this action adds no duplicates.
                    var index = context.Tasks.FindIndex(instance => instance.task == taskTem);
                    if (index != -1)
                    {
                        context.Tasks.RemoveAt(index);
                    }
                }
                else if (context.Tasks.All(instance => instance.task != taskTem))
                {
                    context.Tasks.Add(new TaskInstance(taskTem, context));
                }
            }
            // The locator is rebuilt once after all changes, even when none were made.
            context.Locator.RebuildTasks(context.Tasks);
            yield break;
        }
    }

    [InspectorDropdownName("ChangeModelAction")]
    public class ChangeModelAction : ICharacterModifyAction
    {
        [UnityEngine.SerializeField] private bool defaultModel;
        [UnityEngine.SerializeField, FullInspector.InspectorHideIf("defaultModel")] private CharacterDescription newDescription;
        [UnityEngine.SerializeField, FullInspector.InspectorHideIf("defaultModel")] private EffectIntroducerContainer effects;
        [UnityEngine.SerializeField, FullInspector.InspectorHideIf("defaultModel")] private EffectIntroducerContainer attackEffects;
        [UnityEngine.SerializeField, FullInspector.InspectorHideIf("defaultModel")] private float effectDistance;
        [UnityEngine.SerializeField, FullInspector.InspectorHideIf("defaultModel")] private float attackDistance;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            // defaultModel passes null to SwapModel and creates no effects applier; the fields it
            // would need are hidden in the inspector in that case.
            if (defaultModel)
            {
                context.Instance.SwapModel(null);
            }
            else
            {
                // The effects applier is attached to the GameObject that SwapModel returns for the
                // new description.
                UnityEngine.GameObject g = context.Instance.SwapModel(newDescription);
                context.Instance.CreateEffectsApplier(g, new AnomalyEffectApplier.Config()
                {
                    character = context.Instance,
                    particles = null,
                    effects = effects,
                    attackEffects = attackEffects,
                    effectDistance = effectDistance,
                    attackDistance = attackDistance,
                });
            }
            yield break;
        }
    }
}
