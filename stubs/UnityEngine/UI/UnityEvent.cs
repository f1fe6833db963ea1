// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, a list of listeners
// called in the order they were added. Persistent listeners are the ones Unity's inspector saves
// with a scene; nothing here loads them, so every event has none.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState
    {
        Off,
        RuntimeOnly,
    }

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        public int GetPersistentEventCount()
        {
            return 0;
        }

        public Component GetPersistentTarget(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public string GetPersistentMethodName(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        private protected void Add(Delegate call)
        {
            listeners.Add(call);
        }

        private protected void Remove(Delegate call)
        {
            listeners.Remove(call);
        }

        /// <summary>The listeners at the start of an Invoke: one added or removed meanwhile counts
        /// from the next Invoke on.</summary>
        private protected Delegate[] Listeners()
        {
            return listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in Listeners())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners())
                call(arg0);
        }
    }

    /// <summary>An event with two arguments; the game only derives serializable types from it.</summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
    }
}
