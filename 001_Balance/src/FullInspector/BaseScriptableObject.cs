namespace FullInspector {
    // FullSerializer implementation of fiBaseScriptableObject
    public abstract class BaseScriptableObject : BaseScriptableObject<FullSerializerSerializer> {
    }
}
