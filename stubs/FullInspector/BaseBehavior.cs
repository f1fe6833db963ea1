// Stand-in for FullInspector's BaseBehavior<TSerializer>, BaseScriptableObject<TSerializer> and
// SharedInstance<T, TSerializer>. They keep their fields through TSerializer because Unity's own
// serializer cannot: a BaseScriptableObject's asset holds its state as JSON in the serialized field
// _serializedState, and once the engine has read the asset the fields are filled from it. A
// behaviour keeps its fields in memory, so there is no state to restore on Awake.
using UnityEngine;

namespace FullInspector
{
    public abstract class BaseBehavior<TSerializer> : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }

    public abstract class BaseScriptableObject<TSerializer> : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField, FullSerializer.fsIgnore]
        private string _serializedState;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(_serializedState))
                FullSerializerSerializer.RestoreState(this, _serializedState);
        }
    }

    // A scriptable object sharing one T among its users.
    public abstract class SharedInstance<T, TSerializer> : BaseScriptableObject<TSerializer>
    {
    }
}
