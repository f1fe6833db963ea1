using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Base for stat effects with three phases: begin, per tick scaled by dt, and end. All of them
    /// do nothing by default.
    /// </summary>
    public abstract class StatModifier : IStatModifier
    {
        public virtual void OnBeginChange(Stats stats) { }//на старте. Пример - еда -10
        public virtual void OnUpdateChange(Stats stats, double dt) { }//каждый тик. Пример - температура *dt
        public virtual void OnEndChange(Stats stats) { }//на конце 

        /// <summary>
        /// Показывает, используются ли методы OnUpdateChange() данного объекта
        /// </summary>
        public virtual bool HasUpdateChanges
        {
            get { return false; }
        }
    }
}
