// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, a list of listeners
// called in the order they were added, after its persistent listeners: the ones Unity's inspector
// saves with a scene or a prefab. A prefab's JSON gives them as the event's "m_PersistentCalls":
//   [ { "m_Target": "/Path", "m_TargetAssemblyTypeName": "ComponentType", "m_MethodName": "Method",
//       "m_Mode": "Void", "m_Arguments": { "m_IntArgument": 1 } } ]
// (the mode EventDefined, the default, hands on the event's arguments; Void none; Object, Int,
// Float, String and Bool the argument of that kind); a scene adds them through the editor's
// UnityEditor.Events.UnityEventTools, as the inspector does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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

    public enum PersistentListenerMode
    {
        EventDefined,
        Void,
        Object,
        Int,
        Float,
        String,
        Bool,
    }

    [Serializable]
    public class ArgumentCache
    {
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal string m_ObjectArgumentAssemblyTypeName;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;
    }

    /// <summary>A listener the inspector saved: the target component (given as its object, or as
    /// an object and the component's type name), the method's name, and its argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_TargetAssemblyTypeName;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal ArgumentCache m_Arguments = new ArgumentCache();
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        internal Component Target
        {
            get { return Of(m_Target, m_TargetAssemblyTypeName) as Component; }
        }

        /// <summary>The object, or its object's component of the type named.</summary>
        private static Object Of(Object value, string typeName)
        {
            GameObject owner = value as GameObject ?? (value as Component)?.gameObject;
            return string.IsNullOrEmpty(typeName) || owner == null ? value : owner.GetComponent(typeName.Split(',')[0]);
        }

        /// <summary>Calls the target's method of that name whose parameters take the arguments of
        /// the call's mode.</summary>
        internal void Invoke(Type[] eventTypes, object[] eventArgs)
        {
            Component target = Target;
            if (m_CallState == UnityEventCallState.Off || !target)
                return;
            object[] args;
            switch (m_Mode)
            {
                case PersistentListenerMode.Void: args = new object[0]; break;
                case PersistentListenerMode.Object: args = new object[] { Of(m_Arguments.m_ObjectArgument, m_Arguments.m_ObjectArgumentAssemblyTypeName) }; break;
                case PersistentListenerMode.Int: args = new object[] { m_Arguments.m_IntArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { m_Arguments.m_FloatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { m_Arguments.m_StringArgument }; break;
                case PersistentListenerMode.Bool: args = new object[] { m_Arguments.m_BoolArgument }; break;
                default: args = eventArgs; break;
            }
            Type[] types = m_Mode == PersistentListenerMode.EventDefined ? eventTypes : args.Select(a => a == null ? typeof(Object) : a.GetType()).ToArray();
            MethodInfo method = null;
            for (Type type = target.GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == m_MethodName && m.GetParameters().Length == types.Length
                        && m.GetParameters().Select(p => p.ParameterType).Zip(types, (p, t) => p.IsAssignableFrom(t)).All(ok => ok));
            if (method == null)
                throw new MissingMethodException(target.GetType().Name, m_MethodName);
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // As a call through a delegate: the handler's own exception.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        public Component GetPersistentTarget(int index)
        {
            return m_PersistentCalls[index].Target;
        }

        public string GetPersistentMethodName(int index)
        {
            return m_PersistentCalls[index].m_MethodName;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            m_PersistentCalls[index].m_CallState = state;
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

        /// <summary>Calls the persistent listeners, then gives the listeners at the start of an
        /// Invoke: one added or removed meanwhile counts from the next Invoke on.</summary>
        private protected Delegate[] Listeners(Type[] eventTypes, params object[] eventArgs)
        {
            Delegate[] calls = listeners.ToArray();
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call.Invoke(eventTypes, eventArgs);
            return calls;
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
            foreach (UnityAction call in Listeners(Type.EmptyTypes))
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
            foreach (UnityAction<T0> call in Listeners(new[] { typeof(T0) }, arg0))
                call(arg0);
        }
    }

    /// <summary>An event with two arguments; the game only derives serializable types from it.</summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>The editor's part: adds a persistent listener as the inspector does, the
    /// delegate's target and method.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            Add(unityEvent, call, PersistentListenerMode.EventDefined, new ArgumentCache());
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            Add(unityEvent, call, PersistentListenerMode.EventDefined, new ArgumentCache());
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            Add(unityEvent, call, PersistentListenerMode.Void, new ArgumentCache());
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            Add(unityEvent, call, PersistentListenerMode.Bool, new ArgumentCache { m_BoolArgument = argument });
        }

        private static void Add(UnityEventBase unityEvent, System.Delegate call, PersistentListenerMode mode, ArgumentCache arguments)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall
            {
                m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name, m_Mode = mode, m_Arguments = arguments,
            });
        }
    }
}
