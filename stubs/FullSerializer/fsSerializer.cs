// Stand-in for FullSerializer's fsSerializer: objects to fsData and back by reflection.
// Written: public fields and [SerializeField] fields, readonly ones too (not [NonSerialized],
// [fsIgnore] or [NotSerialized]), public auto-properties and [SerializeField] properties with a
// getter and a setter; delegates never. Strings, bools and numbers as themselves, enums by name,
// Type by full name, arrays and collections as lists, dictionaries as an object when every key
// writes as a string and otherwise as a list of {"Key","Value"}. A value whose type differs from
// the declared one gets "$type" (its full type name; a non-object value moves to "$content"); an
// object met again is written as {"$ref": id} and its first copy gets "$id". A ScriptableObject is
// written by value, with its object name as "m_Name" (as Unity keeps it); any other
// UnityEngine.Object is written as null, and read from a string as the asset at that Resources
// path ("path#Type": the asset as that type, or the component of that type on the prefab at path);
// an asset read so is written back as its path. Converters and processors are honoured.
// A TimeSpan is written as its "c" text, as FullSerializer's date converter writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine;

namespace FullSerializer
{
    public class fsSerializer
    {
        const string kId = "$id", kRef = "$ref", kType = "$type", kContent = "$content", kName = "m_Name";
        const BindingFlags kMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly CultureInfo invariant = CultureInfo.InvariantCulture;

        static readonly List<Type> directConverters = FindDirectConverters();
        static readonly Dictionary<Type, Dictionary<string, Member>> membersByType = new Dictionary<Type, Dictionary<string, Member>>();
        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        // Assets read from their Resources path, written back as that path.
        static readonly ConditionalWeakTable<object, string> assetPaths = new ConditionalWeakTable<object, string>();

        readonly List<fsConverter> converters = new List<fsConverter>();
        readonly List<fsObjectProcessor> processors = new List<fsObjectProcessor>();
        readonly Dictionary<Type, fsConverter> converterByType = new Dictionary<Type, fsConverter>();
        readonly Dictionary<Type, List<fsObjectProcessor>> processorsByType = new Dictionary<Type, List<fsObjectProcessor>>();

        // One top-level call (with the calls its converters make) shares these.
        int depth;
        int nextId;
        readonly Dictionary<object, fsData> written = new Dictionary<object, fsData>(new ReferenceComparer());
        readonly Dictionary<string, object> read = new Dictionary<string, object>();

        public fsSerializer()
        {
            foreach (var type in directConverters)
                AddConverter((fsConverter)Activator.CreateInstance(type));
        }

        // A converter added later is asked before those added earlier.
        public void AddConverter(fsConverter converter)
        {
            // FullSerializer refuses a converter instance that another serializer already holds
            // and throws; this stub never checks and simply moves the converter to this
            // serializer.
            converter.Serializer = this;
            converters.Add(converter);
            converterByType.Clear();
        }

        public void AddProcessor(fsObjectProcessor processor)
        {
            processors.Add(processor);
            processorsByType.Clear();
        }

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            return TrySerialize(typeof(T), instance, out data);
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            if (depth++ == 0)
            {
                written.Clear();
                nextId = 0;
            }
            try
            {
                return Serialize(storageType, instance, out data);
            }
            finally
            {
                depth--;
            }
        }

        // A non-null instance of a fitting type is filled in place; otherwise a new one is made.
        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object boxed = instance;
            var result = TryDeserialize(data, typeof(T), ref boxed);
            instance = boxed is T ? (T)boxed : default(T);
            return result;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object instance)
        {
            if (depth++ == 0)
                read.Clear();
            try
            {
                return Deserialize(data, storageType, ref instance);
            }
            finally
            {
                depth--;
            }
        }

        fsResult Serialize(Type storageType, object instance, out fsData data)
        {
            data = new fsData();
            var unityObject = instance as UnityEngine.Object;
            string assetPath;
            if ((object)unityObject != null)
                lock (assetPaths)
                    if (assetPaths.TryGetValue(unityObject, out assetPath))
                    {
                        data = new fsData(assetPath);
                        return fsResult.Success;
                    }
            if (instance == null || (object)unityObject != null && (unityObject == null || !(unityObject is ScriptableObject)))
                return fsResult.Success;

            Type type = instance is Type ? typeof(Type) : instance.GetType();
            var converter = GetConverter(type);
            if (!type.IsValueType && (converter != null ? converter.RequestCycleSupport(type) : KindOf(type) == Kind.Reflected))
            {
                fsData first;
                if (written.TryGetValue(instance, out first))
                {
                    fsData id;
                    if (!first.IsDictionary || !first.AsDictionary.TryGetValue(kId, out id))
                    {
                        id = new fsData((nextId++).ToString(invariant));
                        AddMeta(first, kId, id, true);
                    }
                    data = new fsData(new Dictionary<string, fsData> { { kRef, id } });
                    return fsResult.Success;
                }
                written[instance] = data;
            }

            var typeProcessors = GetProcessors(type);
            foreach (var processor in typeProcessors)
                processor.OnBeforeSerialize(storageType, instance);
            fsResult result;
            if (converter != null)
            {
                fsData converted;
                result = converter.TrySerialize(instance, out converted, type);
                data.value = converted == null ? null : converted.value;
            }
            else
            {
                result = SerializeBuiltIn(type, instance, data);
            }

            if (type != storageType && Nullable.GetUnderlyingType(storageType) != type)
                AddMeta(data, kType, new fsData(type.FullName), converter != null || KindOf(type) == Kind.Reflected);
            foreach (var processor in typeProcessors)
                processor.OnAfterSerialize(storageType, instance, ref data);
            return result;
        }

        fsResult SerializeBuiltIn(Type type, object instance, fsData data)
        {
            var result = fsResult.Success;
            switch (KindOf(type))
            {
                case Kind.Simple:
                    if (instance is string || instance is bool)
                        data.value = instance;
                    else if (instance is Type)
                        data.value = ((Type)instance).FullName;
                    else if (instance is Enum || instance is char)
                        data.value = instance.ToString();
                    else if (instance is TimeSpan)
                        data.value = ((TimeSpan)instance).ToString("c", invariant);
                    else if (instance is float)
                        data.value = double.Parse(((float)instance).ToString("R", invariant), invariant);
                    else if (instance is double || instance is decimal)
                        data.value = Convert.ToDouble(instance, invariant);
                    else
                        data.value = Convert.ToInt64(instance, invariant);
                    break;

                case Kind.Dictionary:
                    Type keyType, valueType;
                    DictionaryTypes(type, out keyType, out valueType);
                    var keys = new List<fsData>();
                    var values = new List<fsData>();
                    bool stringKeys = true;
                    foreach (DictionaryEntry entry in (IDictionary)instance)
                    {
                        fsData key, value;
                        result += Serialize(keyType, entry.Key, out key);
                        result += Serialize(valueType, entry.Value, out value);
                        keys.Add(key);
                        values.Add(value);
                        stringKeys &= key.IsString;
                    }
                    if (stringKeys)
                    {
                        var dict = new Dictionary<string, fsData>();
                        for (int i = 0; i < keys.Count; i++)
                            dict[keys[i].AsString] = values[i];
                        data.value = dict;
                    }
                    else
                    {
                        var pairs = new List<fsData>();
                        for (int i = 0; i < keys.Count; i++)
                            pairs.Add(new fsData(new Dictionary<string, fsData> { { "Key", keys[i] }, { "Value", values[i] } }));
                        data.value = pairs;
                    }
                    break;

                case Kind.Collection:
                    var items = new List<fsData>();
                    Type itemType = ItemType(type);
                    foreach (var item in (IEnumerable)instance)
                    {
                        fsData itemData;
                        result += Serialize(itemType, item, out itemData);
                        items.Add(itemData);
                    }
                    data.value = items;
                    break;

                default:
                    var members = new Dictionary<string, fsData>();
                    data.value = members;
                    foreach (var member in GetMembers(type).Values)
                    {
                        fsData memberData;
                        result += Serialize(member.Type, member.Get(instance), out memberData);
                        members[member.Name] = memberData;
                    }
                    if (instance is ScriptableObject)
                        members[kName] = new fsData(((ScriptableObject)instance).name);
                    break;
            }
            return result;
        }

        fsResult Deserialize(fsData data, Type storageType, ref object instance)
        {
            Type type = Nullable.GetUnderlyingType(storageType) ?? storageType;
            string id = null;
            if (data.IsDictionary)
            {
                var dict = data.AsDictionary;
                fsData meta;
                if (dict.TryGetValue(kRef, out meta))
                {
                    if (meta.IsString && read.TryGetValue(meta.AsString, out instance))
                        return fsResult.Success;
                    return fsResult.Fail("No object with $id " + fsJsonPrinter.CompressedJson(meta) + " was read before its $ref");
                }
                if (dict.TryGetValue(kType, out meta) && meta.IsString)
                {
                    Type named = FindType(meta.AsString);
                    // This stub skips the value when the named type cannot be held by the declared
                    // type; FullSerializer instead notes that it ignores the type specifier and
                    // reads the value as the declared type.
                    if (named == null || !type.IsAssignableFrom(named))
                        return fsResult.Warn("$type " + meta.AsString + " is no " + type + "; the value is skipped");
                    type = named;
                }
                if (dict.TryGetValue(kId, out meta) && meta.IsString)
                    id = meta.AsString;
                if (dict.TryGetValue(kContent, out meta))
                    data = meta;
            }
            if (data.IsNull)
            {
                instance = null;
                return fsResult.Success;
            }
            if (instance != null && !type.IsInstanceOfType(instance))
                instance = null;

            var typeProcessors = GetProcessors(type);
            foreach (var processor in typeProcessors)
                processor.OnBeforeDeserialize(type, ref data);

            fsResult result;
            var converter = GetConverter(type);
            if (converter != null)
            {
                if (instance == null)
                    instance = converter.CreateInstance(data, type);
                if (id != null)
                    read[id] = instance;
                result = converter.TryDeserialize(data, ref instance, type);
                if (id != null)
                    read[id] = instance;
            }
            else
            {
                result = DeserializeBuiltIn(data, type, ref instance, id);
            }

            foreach (var processor in typeProcessors)
                processor.OnAfterDeserialize(type, instance);
            return result;
        }

        fsResult DeserializeBuiltIn(fsData data, Type type, ref object instance, string id)
        {
            var result = fsResult.Success;
            switch (KindOf(type))
            {
                case Kind.Simple:
                    try
                    {
                        if (type == typeof(string) || type == typeof(bool))
                            instance = data.IsString || data.IsBool ? Convert.ChangeType(data.value, type, invariant) : null;
                        else if (type == typeof(Type))
                            instance = data.IsString ? FindType(data.AsString) : null;
                        else if (type.IsEnum)
                            instance = data.IsString ? Enum.Parse(type, data.AsString) : data.IsInt64 ? Enum.ToObject(type, data.AsInt64) : null;
                        else if (type == typeof(char))
                            instance = data.IsString && data.AsString.Length == 1 ? (object)data.AsString[0] : null;
                        else if (type == typeof(TimeSpan))
                            instance = data.IsString ? (object)TimeSpan.Parse(data.AsString, invariant) : null;
                        else if (data.IsInt64 || data.IsDouble)
                            instance = Convert.ChangeType(data.value, type, invariant);
                        else if (data.IsString)
                            instance = Convert.ChangeType(double.Parse(data.AsString, invariant), type, invariant);
                        else
                            instance = null;
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
                    {
                        instance = null;
                    }
                    if (instance == null)
                        return fsResult.Fail("Cannot read " + fsJsonPrinter.CompressedJson(data) + " as " + type);
                    return result;

                case Kind.Dictionary:
                    Type keyType, valueType;
                    DictionaryTypes(type, out keyType, out valueType);
                    var dict = (IDictionary)CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type);
                    var entries = new List<KeyValuePair<fsData, fsData>>();
                    if (data.IsDictionary)
                    {
                        foreach (var entry in data.AsDictionary)
                            entries.Add(new KeyValuePair<fsData, fsData>(new fsData(entry.Key), entry.Value));
                    }
                    else if (data.IsList)
                    {
                        foreach (var pair in data.AsList)
                        {
                            fsData key, value;
                            if (!pair.IsDictionary || !pair.AsDictionary.TryGetValue("Key", out key) || !pair.AsDictionary.TryGetValue("Value", out value))
                                return fsResult.Fail("A dictionary entry needs Key and Value: " + fsJsonPrinter.CompressedJson(pair));
                            entries.Add(new KeyValuePair<fsData, fsData>(key, value));
                        }
                    }
                    else
                    {
                        return fsResult.Fail(type + " expects an object or a list, not " + data.Type);
                    }
                    foreach (var entry in entries)
                    {
                        object key = null, value = null;
                        var keyResult = Deserialize(entry.Key, keyType, ref key);
                        result += keyResult + Deserialize(entry.Value, valueType, ref value);
                        if (keyResult.Succeeded && key != null)
                            dict[key] = DefaultIfNull(value, valueType);
                    }
                    instance = dict;
                    return result;

                case Kind.Collection:
                    if (!data.IsList)
                        return fsResult.Fail(type + " expects a list, not " + data.Type);
                    Type itemType = ItemType(type);
                    var items = new List<object>();
                    foreach (var itemData in data.AsList)
                    {
                        object item = null;
                        result += Deserialize(itemData, itemType, ref item);
                        items.Add(DefaultIfNull(item, itemType));
                    }
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(itemType, items.Count);
                        for (int i = 0; i < items.Count; i++)
                            array.SetValue(items[i], i);
                        instance = array;
                        return result;
                    }
                    // As FullSerializer does, a collection the object already holds is filled again.
                    var collection = instance ?? CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type);
                    var list = collection as IList;
                    if (list != null)
                        list.Clear();
                    else if (instance != null)
                        typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Clear").Invoke(collection, null);
                    var add = list == null ? typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Add") : null;
                    foreach (var item in items)
                    {
                        if (list != null)
                            list.Add(item);
                        else
                            add.Invoke(collection, new[] { item });
                    }
                    instance = collection;
                    return result;

                default:
                    if (typeof(UnityEngine.Object).IsAssignableFrom(type) && data.IsString)
                    {
                        var path = data.AsString.Split('#');
                        var asType = path.Length > 1 ? FindType(path[1]) : type;
                        instance = Resources.Load(path[0], typeof(Component).IsAssignableFrom(asType) ? type : asType);
                        if (path.Length > 1 && instance is GameObject)
                            instance = ((GameObject)instance).GetComponent(asType);
                        if (instance != null)
                            lock (assetPaths)
                            {
                                assetPaths.Remove(instance);
                                assetPaths.Add(instance, data.AsString);
                            }
                        return instance == null ? fsResult.Warn("No asset " + data.AsString) : result;
                    }
                    if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        instance = null;
                        return fsResult.Warn("A reference to a " + type + " is not read");
                    }
                    if (!data.IsDictionary)
                        return fsResult.Fail(type + " expects an object, not " + data.Type);
                    if (instance == null)
                        instance = CreateInstance(type);
                    if (instance == null)
                        return fsResult.Fail("Cannot create an instance of " + type);
                    if (id != null)
                        read[id] = instance;
                    var members = GetMembers(instance.GetType());
                    foreach (var entry in data.AsDictionary)
                    {
                        Member member;
                        if (!members.TryGetValue(entry.Key, out member))
                            continue;
                        object value = member.Get(instance);
                        var memberResult = Deserialize(entry.Value, member.Type, ref value);
                        result += memberResult;
                        if (memberResult.Succeeded && (value != null || !member.Type.IsValueType || Nullable.GetUnderlyingType(member.Type) != null))
                            member.Set(instance, value);
                    }
                    fsData name;
                    if (instance is ScriptableObject && data.AsDictionary.TryGetValue(kName, out name) && name.IsString)
                        ((ScriptableObject)instance).name = name.AsString;
                    return result;
            }
        }

        // A ScriptableObject is made through ScriptableObject.CreateInstance; a type without a
        // parameterless constructor is made without running one.
        internal static object CreateInstance(Type type)
        {
            if (type.IsAbstract)
                return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return ScriptableObject.CreateInstance(type);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                return null;
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return FormatterServices.GetUninitializedObject(type);
        }

        static object DefaultIfNull(object value, Type type)
        {
            return value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
        }

        enum Kind { Simple, Dictionary, Collection, Reflected }

        static Kind KindOf(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Type) || type == typeof(TimeSpan))
                return Kind.Simple;
            if (typeof(IDictionary).IsAssignableFrom(type) || GenericInterface(type, typeof(IDictionary<,>)) != null)
                return Kind.Dictionary;
            if (type.IsArray || typeof(IList).IsAssignableFrom(type) || ItemType(type) != null)
                return Kind.Collection;
            return Kind.Reflected;
        }

        static Type ItemType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            var collection = GenericInterface(type, typeof(ICollection<>));
            if (collection != null)
                return collection.GetGenericArguments()[0];
            return typeof(IList).IsAssignableFrom(type) ? typeof(object) : null;
        }

        static void DictionaryTypes(Type type, out Type keyType, out Type valueType)
        {
            var dictionary = GenericInterface(type, typeof(IDictionary<,>));
            keyType = dictionary == null ? typeof(object) : dictionary.GetGenericArguments()[0];
            valueType = dictionary == null ? typeof(object) : dictionary.GetGenericArguments()[1];
        }

        // The type itself when it is that interface, else the first such interface it implements.
        static Type GenericInterface(Type type, Type definition)
        {
            var candidates = new List<Type>(type.GetInterfaces());
            candidates.Insert(0, type);
            return candidates.Find(t => t.IsInterface && t.IsGenericType && t.GetGenericTypeDefinition() == definition);
        }

        // A $id goes into the object itself (which may still be filling); a $type goes first.
        // Data that is not an object of members moves to "$content".
        static void AddMeta(fsData data, string key, fsData value, bool intoObject)
        {
            if (intoObject && data.IsDictionary && key == kId)
            {
                data.AsDictionary[key] = value;
                return;
            }
            var meta = new Dictionary<string, fsData> { { key, value } };
            if (intoObject && data.IsDictionary)
            {
                foreach (var entry in data.AsDictionary)
                    meta[entry.Key] = entry.Value;
            }
            else
            {
                meta[kContent] = new fsData { value = data.value };
            }
            data.value = meta;
        }

        fsConverter GetConverter(Type type)
        {
            fsConverter converter;
            if (!converterByType.TryGetValue(type, out converter))
            {
                for (int i = converters.Count - 1; i >= 0 && converter == null; i--)
                    if (converters[i].CanProcess(type))
                        converter = converters[i];
                converterByType[type] = converter;
            }
            return converter;
        }

        List<fsObjectProcessor> GetProcessors(Type type)
        {
            List<fsObjectProcessor> found;
            if (!processorsByType.TryGetValue(type, out found))
            {
                found = processors.FindAll(processor => processor.CanProcess(type));
                processorsByType[type] = found;
            }
            return found;
        }

        static Type FindType(string name)
        {
            lock (typesByName)
            {
                Type type;
                if (!typesByName.TryGetValue(name, out type))
                {
                    type = Type.GetType(name);
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        type = type ?? assembly.GetType(name);
                    typesByName[name] = type;
                }
                return type;
            }
        }

        static List<Type> FindDirectConverters()
        {
            var found = new List<Type>();
            foreach (var type in typeof(fsSerializer).Assembly.GetTypes())
            {
                if (type.IsAbstract || type.ContainsGenericParameters || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                for (var t = type.BaseType; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(fsDirectConverter<>))
                        found.Add(type);
            }
            return found;
        }

        // Base classes of the Unity stand-in add no members.
        static Dictionary<string, Member> GetMembers(Type type)
        {
            lock (membersByType)
            {
                Dictionary<string, Member> members;
                if (membersByType.TryGetValue(type, out members))
                    return members;
                var names = new HashSet<string>();
                var levels = new List<List<Member>>();
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                {
                    // A pair is read and written as {"Key", "Value"}, through its two fields.
                    members = new Dictionary<string, Member>();
                    foreach (var name in new[] { "Key", "Value" })
                        members[name] = new Member { Name = name, Type = type.GetProperty(name).PropertyType, field = type.GetField(name.ToLowerInvariant(), kMembers) };
                    membersByType[type] = members;
                    return members;
                }
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (typeof(UnityEngine.Object).IsAssignableFrom(t) && t.Assembly == typeof(UnityEngine.Object).Assembly)
                        break;
                    var level = new List<Member>();
                    foreach (var field in t.GetFields(kMembers))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && !field.IsNotSerialized
                            && Serializable(field, field.FieldType) && names.Add(field.Name))
                            level.Add(new Member { Name = field.Name, Type = field.FieldType, field = field });
                    }
                    foreach (var property in t.GetProperties(kMembers))
                    {
                        // A public auto-property counts whatever its setter's access, as in { get; private set; }.
                        var getter = property.GetGetMethod();
                        bool publicAuto = getter != null && property.GetSetMethod(true) != null && getter.IsDefined(typeof(CompilerGeneratedAttribute), false);
                        if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                            && (publicAuto || property.IsDefined(typeof(SerializeField), true))
                            && Serializable(property, property.PropertyType) && names.Add(property.Name))
                            level.Add(new Member { Name = property.Name, Type = property.PropertyType, property = property });
                    }
                    levels.Insert(0, level);
                }
                members = new Dictionary<string, Member>();
                foreach (var level in levels)
                    foreach (var member in level)
                        members[member.Name] = member;
                membersByType[type] = members;
                return members;
            }
        }

        static bool Serializable(MemberInfo member, Type type)
        {
            return !member.IsDefined(typeof(fsIgnoreAttribute), true) && !member.IsDefined(typeof(FullInspector.NotSerializedAttribute), true)
                && !typeof(Delegate).IsAssignableFrom(type);
        }

        sealed class Member
        {
            public string Name;
            public Type Type;
            public FieldInfo field;
            public PropertyInfo property;

            public object Get(object instance)
            {
                return field != null ? field.GetValue(instance) : property.GetValue(instance, null);
            }

            public void Set(object instance, object value)
            {
                if (field != null)
                    field.SetValue(instance, value);
                else
                    property.SetValue(instance, value, null);
            }
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
