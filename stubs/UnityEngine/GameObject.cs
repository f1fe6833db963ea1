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
        /// <summary>A prefab asset is kept inactive, outside the scenes (a fresh run keeps it too);
        /// its copies start active when prefabActive is set.</summary>
        internal bool isPrefab, prefabActive;
        internal int sceneHandle = EngineHost.Scenes.creationHandle;
        private bool isActive = true;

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

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, whose setter throws for a
        /// tag that is not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is stored as the layer here, while Unity keeps a layer within 0 to 31 and logs
        /// an error for a value outside that range.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public SceneManagement.Scene scene
        {
            get { return EngineHost.Scenes.SceneOf(this); }
        }

        /// <summary>Finds an active game object by name, or by a path such as "/Root/Child".</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in EngineHost.Scene.Objects)
                    if (root.transform.parent == null && root.name == rootName && root.activeInHierarchy)
                    {
                        Transform found = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                            return found.gameObject;
                    }
                return null;
            }
            return EngineHost.Scene.Objects.FirstOrDefault(o => o && o.activeInHierarchy && o.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag, unlike Unity, which throws a UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.Scene.Objects.Where(o => o && o.activeInHierarchy && o.tag == tag).ToArray();
        }

        internal void SetActiveSilently(bool value)
        {
            isActive = value;
        }

        internal Component AddComponentSilently(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            components.Add(component);
            return component;
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return isActive; }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public bool activeInHierarchy
        {
            get { return isActive && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (isActive == value)
                return;
            bool wasActive = activeInHierarchy;
            isActive = value;
            if (wasActive != activeInHierarchy)
                EngineHost.Scene.ActivationChanged(this, !wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
                return UseRectTransform();
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);

            var component = (Component)Activator.CreateInstance(componentType, true);
            ObjectCloner.CreateSerializedDefaults(component, 0);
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

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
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

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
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
