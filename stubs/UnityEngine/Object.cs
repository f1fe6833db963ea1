// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares
// equal to null and tests false, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextInstanceId;

        private readonly int instanceId = ++nextInstanceId;
        private string objectName;

        internal bool isDestroyed;

        public string name
        {
            get { return this is Component component && component.gameObject != null ? component.gameObject.name : objectName; }
            set
            {
                if (this is Component component && component.gameObject != null)
                    component.gameObject.name = value;
                else
                    objectName = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : (other == null && !this);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.isDestroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !x, yNull = !y;
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
                EngineHost.Scene.QueueDestroy(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
                EngineHost.Scene.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
                go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return EngineHost.Scene.FindObjects(type, false).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineHost.Scene.FindObjects(typeof(T), false).Cast<T>().ToArray();
        }

        /// <summary>As in Unity, the array's element type is the type asked for.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = EngineHost.Scene.FindObjects(type, false).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }
}
