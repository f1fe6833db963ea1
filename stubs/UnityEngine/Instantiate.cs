// Stand-in for UnityEngine.Object.Instantiate: clones an object as Unity's serialization does.
// A GameObject is cloned with its children and components; serialized fields (public ones and
// [SerializeField] ones, and an engine component's plain-valued properties) are copied, lists,
// arrays and [Serializable] objects deeply (in a FullInspector behaviour, which serializes objects
// of any class, also those of the behaviour's own assembly), and a reference to an object inside
// the cloned hierarchy points at its clone. A cloned asset that restores its state from a
// serialized field hears OnAfterDeserialize, as a loaded one does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate(original, position, rotation, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, true, clone =>
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            });
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        private static Object Clone(Object original, Transform parent, bool worldSpace, Action<GameObject> place = null)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                ObjectCloner.CopyFields(original, copy, new Dictionary<Object, Object>());
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    EngineHost.Scene.RegisterAsset(copy);
                    EngineHost.Scene.Call(copy, "Awake");
                    EngineHost.Scene.Call(copy, "OnEnable");
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = ObjectCloner.CloneHierarchy(source, map);
            root.name = source.name + "(Clone)";
            if (parent != null)
                root.transform.SetParent(parent, worldSpace);
            place?.Invoke(root);
            if (source.activeSelf || source.prefabActive)
                root.SetActive(true);
            return map[original];
        }
    }

    internal static class ObjectCloner
    {
        private const int MaxDepth = 10;

        /// <summary>Builds the clone inactive, so no script wakes before its fields are copied.</summary>
        public static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject root = Build(source, map);
            root.SetActiveSilently(false);
            // No component of a cloned hierarchy hears OnBeforeSerialize or OnAfterDeserialize in
            // this stub, though Unity calls them on each ISerializationCallbackReceiver while
            // instantiating.
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from)
                    CopyFields(from, pair.Value, map);
            return root;
        }

        private static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            if (source.transform is RectTransform)
                clone.UseRectTransform();
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components)
                if (component && !(component is Transform))
                    map[component] = clone.AddComponentSilently(component.GetType());
            foreach (Transform child in source.transform)
            {
                GameObject childClone = Build(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
                childClone.SetActiveSilently(child.gameObject.activeSelf);
            }
            return clone;
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0, Assembly anyClassOf = null)
        {
            bool transform = from is Transform;
            if (IsFullInspectorBehaviour(from.GetType()))
                anyClassOf = from.GetType().Assembly;
            for (Type type = from.GetType(); type != null && type != typeof(Object) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (transform ? field.DeclaringType == typeof(Transform) && IsHierarchy(field) : !Serialized(field) && !EngineValue(field))
                        continue;
                    field.SetValue(to, CloneValue(field.GetValue(from), map, depth + 1, anyClassOf));
                }
            }
            if (from is Behaviour behaviour)
                ((Behaviour)to).SetEnabledSilently(behaviour.enabled);
        }

        /// <summary>As Unity's serialization does, gives each serialized field that is null and
        /// holds a list, an array or a [Serializable] class a new, empty value.</summary>
        public static void CreateSerializedDefaults(object target, int depth)
        {
            if (depth > MaxDepth)
                return;
            for (Type type = target.GetType(); type != null && type != typeof(Object) && type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(field) || field.GetValue(target) != null)
                        continue;
                    Type fieldType = field.FieldType;
                    object value = null;
                    if (fieldType.IsArray && fieldType.GetArrayRank() == 1)
                        value = Array.CreateInstance(fieldType.GetElementType(), 0);
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                        value = Activator.CreateInstance(fieldType);
                    else if (fieldType.IsClass && !fieldType.IsAbstract && !fieldType.IsGenericTypeDefinition && fieldType != typeof(string)
                        && !typeof(Object).IsAssignableFrom(fieldType) && !typeof(Delegate).IsAssignableFrom(fieldType)
                        && fieldType.IsDefined(typeof(SerializableAttribute), false)
                        && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        value = Activator.CreateInstance(fieldType, true);
                        CreateSerializedDefaults(value, depth + 1);
                    }
                    if (value != null)
                        field.SetValue(target, value);
                }
        }

        private static bool IsHierarchy(FieldInfo field)
        {
            return field.Name == "children" || field.Name == "parentTransform";
        }

        /// <summary>An engine component's serialized value (a light's type, a collider's size): here
        /// the backing field of its property, of a plain value type.</summary>
        private static bool EngineValue(FieldInfo field)
        {
            // Only value-type and string backing fields count, so an engine component's
            // auto-property holding an object reference keeps its default in the clone, while
            // Unity copies serialized references of engine components.
            return field.DeclaringType.Assembly == typeof(Object).Assembly && field.Name.EndsWith(">k__BackingField", StringComparison.Ordinal)
                && (field.FieldType.IsValueType || field.FieldType == typeof(string));
        }

        private static bool Serialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static bool IsFullInspectorBehaviour(Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition().FullName == "FullInspector.BaseBehavior`1")
                    return true;
            return false;
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth, Assembly anyClassOf)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out Object mapped) ? mapped : unityObject;
                case string _:
                    return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CloneValue(array.GetValue(i), map, depth + 1, anyClassOf), i);
                    return arrayCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType || depth > MaxDepth)
                return value;
            // A list of lists is copied deeply here, while Unity does not serialize nested lists
            // and leaves such a field to the clone's constructor.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(CloneValue(item, map, depth + 1, anyClassOf));
                return list;
            }
            if ((type.Assembly == anyClassOf || type.IsDefined(typeof(SerializableAttribute), false)) && !(value is Delegate))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth, anyClassOf);
                return copy;
            }
            // An object of a class that is not [Serializable] and not from a FullInspector
            // behaviour's assembly, a delegate for example, is shared between original and clone
            // here; Unity does not serialize such a field, so its clone keeps its constructor's
            // value.
            return value;
        }
    }
}
