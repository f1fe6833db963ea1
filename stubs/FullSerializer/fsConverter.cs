// Stand-in for FullSerializer's extension points: fsConverter (takes over the data of the types it
// can process), fsDirectConverter<T> (a converter for exactly T, written as a JSON object; every
// concrete one in this assembly is registered by each new fsSerializer), fsObjectProcessor (called
// around each value of the types it can process), and the attributes [fsObject] and [fsIgnore].
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public abstract class fsConverter
    {
        public fsSerializer Serializer { get; internal set; }

        public abstract bool CanProcess(Type type);

        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);

        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

        public virtual object CreateInstance(fsData data, Type storageType)
        {
            return fsSerializer.CreateInstance(storageType);
        }

        // With cycle support an object met twice is written once, with "$id", and then as "$ref".
        public virtual bool RequestCycleSupport(Type storageType)
        {
            return true;
        }

        protected fsResult SerializeMember<T>(Dictionary<string, fsData> data, string name, T value)
        {
            fsData memberData;
            var result = Serializer.TrySerialize(typeof(T), value, out memberData);
            if (result.Succeeded)
                data[name] = memberData;
            return result;
        }

        protected fsResult DeserializeMember<T>(Dictionary<string, fsData> data, string name, out T value)
        {
            value = default(T);
            fsData memberData;
            if (!data.TryGetValue(name, out memberData))
                return fsResult.Fail("Unable to find member \"" + name + "\"");
            object instance = null;
            var result = Serializer.TryDeserialize(memberData, typeof(T), ref instance);
            if (instance is T)
                value = (T)instance;
            return result;
        }
    }

    public abstract class fsDirectConverter<TModel> : fsConverter
    {
        public sealed override bool CanProcess(Type type)
        {
            return type == typeof(TModel);
        }

        public sealed override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            serialized = fsData.CreateDictionary();
            return DoSerialize((TModel)instance, serialized.AsDictionary);
        }

        public sealed override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            if (!data.IsDictionary)
                return fsResult.Fail(typeof(TModel) + " expects an object, not " + data.Type);
            var model = (TModel)instance;
            var result = DoDeserialize(data.AsDictionary, ref model);
            instance = model;
            return result;
        }

        protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);

        protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
    }

    public abstract class fsObjectProcessor
    {
        // Processes every type unless overridden.
        public virtual bool CanProcess(Type type)
        {
            return true;
        }

        public virtual void OnBeforeSerialize(Type storageType, object instance) { }

        public virtual void OnAfterSerialize(Type storageType, object instance, ref fsData data) { }

        public virtual void OnBeforeDeserialize(Type storageType, ref fsData data) { }

        public virtual void OnAfterDeserialize(Type storageType, object instance) { }
    }

    // Options of the real library's code generation; nothing here reads them.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class fsObjectAttribute : Attribute
    {
        public bool DoNotEmitAot;
    }

    // The member is neither written nor read.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute
    {
    }
}
