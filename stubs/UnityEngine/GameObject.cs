// Stand-in for UnityEngine.GameObject: a named, activatable holder of components with a Transform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            EngineHost.Scene.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
                EngineHost.Scene.ActivationChanged(this, !wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (required != null && GetComponent(required) == null)
                        AddComponent(required);

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            components.Add(component);
            EngineHost.Scene.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c && c.GetType().Name == type);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c && c is T).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => c && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents(type))
                .ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentsInParent<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }
    }
}
