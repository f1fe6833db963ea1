// Stand-in for FullInspector's serializer plumbing: FullSerializerSerializer (the serializer type
// argument of BaseBehavior and BaseScriptableObject), its metadata type, the interfaces the
// project's fiLoadedSerializers and fiEngineSettings implement, fiSettings (the folders
// fiEngineSettings sets) and fiPropertyDrawerMonoBehaviorContainer<T> (the base of generated
// storage components).
using System;
using FullSerializer;
using UnityEngine;

namespace FullInspector
{
    public class FullSerializerSerializer
    {
        /// <summary>Fills the target's fields from its state, JSON as FullSerializer writes it.</summary>
        internal static void RestoreState(object target, string state)
        {
            fsData data;
            fsJsonParser.Parse(state, out data).AssertSuccess();
            new fsSerializer().TryDeserialize(data, target.GetType(), ref target).AssertSuccess();
        }
    }

    public interface fiSettingsProcessor
    {
        void Process();
    }

    public static class fiSettings
    {
        public static string RootDirectory;
        public static string RootGeneratedDirectory;
        public static string RootLocalGeneratedDirectory;
    }
}

namespace FullInspector.Internal
{
    public interface fiILoadedSerializers
    {
        Type DefaultSerializerProvider { get; }
        Type[] AllLoadedSerializerProviders { get; }
    }

    public class fiPropertyDrawerMonoBehaviorContainer<T> : MonoBehaviour
    {
    }
}

namespace FullInspector.Serializers.FullSerializer
{
    public class FullSerializerMetadata
    {
    }
}
