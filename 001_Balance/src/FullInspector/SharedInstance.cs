namespace FullInspector {
    // FullSerializer implementation of fiSharedInstance
    public abstract class SharedInstance<T> : SharedInstance<T, FullSerializerSerializer> {
    }
}
