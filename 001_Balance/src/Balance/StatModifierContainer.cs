using System;
using UnityEngine;

/// <summary>
/// Класс представлен в виде трёх отдельных списков с эффектами для каждого из состояний персонажа.
/// Это связано с тем, что модификатор будет использоваться для эффектов предметов.
/// Каждый предмет может работать во время активной фазы, и изменение мудификатора на одно состояние приведёт к
/// изменению на все состояния,чего нам нужно избежать
/// </summary>

namespace Balance
{
    /*
     * Класс для хранения множества StatValue, так проще инспектировать бэланс, т.к. он не рвётся между разметкой оболчки класса
     */
    [Serializable]
    public class StatModifierContainer : StatModifier
    {

        [SerializeField] private StatValue[] beginStatChanges, updateStatChanges ;
        /// <summary>
        /// The end list is shown in the inspector only when the update list is non-empty.
        /// </summary>
        [SerializeField] [FullInspector.InspectorShowIf("HasUpdateChanges")] private StatValue[] endStatChanges;

        public override bool HasUpdateChanges
        {
            // Throws if updateStatChanges was never assigned.
            get { return updateStatChanges.Length > 0; }
        }

        public override void OnBeginChange(Stats stats)
        {
            foreach (var mod in beginStatChanges)
            {
                mod.ApplyToStat(stats);
            }
        }

        public override void OnUpdateChange(Stats stats, double dt)
        {
            foreach (var mod in updateStatChanges)
            {
                mod.ApplyToStat(stats, dt);
            }
        }

        public override void OnEndChange(Stats stats)
        {
            foreach (var mod in endStatChanges)
            {
                mod.ApplyToStat(stats);
            }
        }
    }
}
