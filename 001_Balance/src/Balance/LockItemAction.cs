/*
 * Locks required inventory items for a character on an all-or-nothing basis, and collects the
 * items locked by LockItemAction entries nested in ComplexAction trees. Handle first checks every
 * requested item. If any is short, it reports all shortages in one message and stops the task
 * instead of locking a partial set. Only when every item is available does it lock each one and
 * yield that item's lockAction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Balance
{
    public class LockItemAction : ICharacterModifyAction
    {
        IEnumerable<ICharacterModifyAction> ICharacterModifyAction.Handle(CharacterEntity context)
        {
            var message = new StringBuilder();
            bool canLock = true;
            if (context.ActiveTask != null)
            {
                // Locking is skipped entirely when the active task does not reset on cancel and
                // its SimpleLifeTime has already counted down part way, that is, remainTime is
                // below time.
                if (context.ActiveTask.task.ResetWhenCancel == false && context.ActiveTask.lifeTime is SimpleLifeTime &&
                    (context.ActiveTask.lifeTime as SimpleLifeTime).remainTime <
                    (context.ActiveTask.lifeTime as SimpleLifeTime).time)
                {
                    yield break;
                }
            }

            foreach (var i in items)
            {
                if (!context.Items.HasAvailableItems(i))
                {
                    canLock = false;
                    string itemName = LC.T(i.item.name + "_caption");
                    message.AppendFormat(LC.T("not_enough_items_in_inventory", itemName, i.Amount, Environment.NewLine));
                }
            }

            if (!canLock)
            {
                GamePanelLog.Print(message.ToString(), true, null);
                // A StopTaskAction built without a task stops whatever task is active on the
                // character.
                yield return new StopTaskAction();
                yield break;
            }

            foreach (ItemInstance i in items)
            {
                // An Index of -1 means the request names no slot, so the inventory looks up a
                // matching item; otherwise the item at that slot is used.
                ItemInstance item = i.Index == -1 ? context.Items[i, true] : context.Items[i.Index];
                if (item.Lock(context.AddLockContext(i)))
                {
                    yield return i.item.lockAction;
                }
                else
                {
                    LogModule<LogModuleConfigs.Global>.e("Can't lock item " + item.item.name);
                }
            }
            // Runs once after all locks, and only on the path where locking was attempted.
            context.Items.RefreshItemsPool();
        }

        public ItemInstance[] items { get; set; }

        /// <summary>
        /// Walks a ComplexAction recursively. An action that is not itself a ComplexAction yields
        /// nothing, even a LockItemAction passed in directly.
        /// </summary>
        public static IEnumerable<ItemInstance> GetLockItems(ICharacterModifyAction action)
        {
            ComplexAction complex = action as ComplexAction;
            if (complex != null)
            {
                foreach (ICharacterModifyAction a in complex.Actions)
                {
                    LockItemAction lockItem = a as LockItemAction;
                    if (lockItem != null)
                    {
                        foreach (ItemInstance i in lockItem.items)
                        {
                            yield return i;
                        }
                    }
                    if (a is ComplexAction)
                    {
                        foreach (ItemInstance i in GetLockItems(a))
                        {
                            yield return i;
                        }
                    }
                }
            }
        }
    }
}
