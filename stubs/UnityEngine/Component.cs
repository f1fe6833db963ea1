// Stand-in for UnityEngine.Component: a part of a GameObject, reaching its object and siblings.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class Component : Object
    {
        public GameObject gameObject { get; private set; }

        public Transform transform
        {
            get { return gameObject != null ? gameObject.transform : null; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public void SendMessage(string methodName, object value)
        {
            if (!gameObject.components.ToArray().OfType<MonoBehaviour>().Aggregate(false, (received, b) => EngineHost.Scene.CallMessage(b, methodName, value) | received))
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in transform.SelfAndDescendants().ToArray())
                if (t.gameObject.activeInHierarchy)
                    foreach (MonoBehaviour behaviour in t.gameObject.components.ToArray().OfType<MonoBehaviour>())
                        received |= EngineHost.Scene.CallMessage(behaviour, methodName, null);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInParent<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                EngineHost.Scene.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal void SetEnabledSilently(bool value)
        {
            isEnabled = value;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    /// <summary>
    /// This stub has only the one-type constructor and field, while Unity's RequireComponent also
    /// takes two or three types, held in m_Type1 and m_Type2.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
