using System;
using UnityEngine.Events;

namespace FullInspector.Generated {

    // Convenience class for concrete instances of generic types so that you can edit them using the unity inspector
    [Serializable]
    public class Generated_UnityEngine_Events_UnityEvent_string_System_String____NoGenerics : UnityEvent<string, string[]> { }

    // 
    // The following class definitions are workarounds for MonoBehaviours to handle Unity serialization
    // of abstract classes and generics and dictionaries. In short, Unity does not handle them.
    // 
    // As a workaround, we create storage behaviors and use our serializer within them. These behaviors
    // also draw custom inspectors.
    // 

    /// <summary>
    /// The standard behavior that the metadata copies and renders the inspector for.
    /// </summary>
    [UnityEngine.AddComponentMenu("")]
    public class Generated_UnityEngine_Events_UnityEvent_string_System_String____MonoBehaviourStorage : FullInspector.Internal.fiPropertyDrawerMonoBehaviorContainer<Generated_UnityEngine_Events_UnityEvent_string_System_String____NoGenerics> { }
}
