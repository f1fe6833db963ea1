// Stand-in for UnityEngine.ScriptableObject: a data object outside any scene, woken on creation.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type throws here, where Unity returns null with a logged message.
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            ObjectCloner.CreateSerializedDefaults(instance, 0);
            instance.name = "";
            EngineHost.Scene.RegisterAsset(instance);
            EngineHost.Scene.Call(instance, "Awake");
            EngineHost.Scene.Call(instance, "OnEnable");
            return instance;
        }
    }
}
