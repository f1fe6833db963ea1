namespace FullInspector {
    // FullSerializer implementation of fiBaseBehavior
    public abstract class BaseBehavior : BaseBehavior<FullSerializerSerializer> {
    }
}
