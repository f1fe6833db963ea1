/*
 * Bases of the balance data. Every balance object is a FullInspector scriptable object, so it is a
 * Unity object with a name; loaded balance names it after its key (BalanceObjectNameSetter).
 * Data classes derive from BalanceObject<T> with themselves as T. SingletonBalanceObject<T> adds one
 * shared instance per type, set by GameBalanceSingletones. BalanceRef<T> holds a reference to a
 * balance object from a scene component.
 */
using System;
using FullInspector;

namespace Balance
{
    public abstract class BalanceObject : BaseScriptableObject
    {
    }

    public abstract class BalanceObject<T> : BalanceObject where T : BalanceObject<T>
    {
    }

    public abstract class SingletonBalanceObject<T> : BalanceObject<T> where T : SingletonBalanceObject<T>
    {
        /// <summary>
        /// Null until set; nothing loads it on first read.
        /// </summary>
        public static T Instance { get; set; }
    }

    /// <summary>
    /// Settings object published with the others by GameBalanceSingletones.
    /// </summary>
    public class BalanceObjectsRuntimeCache : SingletonBalanceObject<BalanceObjectsRuntimeCache>
    {
    }

    [Serializable]
    public class BalanceRef<T> where T : BalanceObject
    {
        public T balanceObject;
    }

    /// <summary>
    /// Marks a class whose public fields are serialized as balance data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BalanceUsePublicFieldAttribute : Attribute
    {
    }
}
