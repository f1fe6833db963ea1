/// <summary>
/// Boxes a value in a shared reference that converts implicitly to T.
/// </summary>
public class Ref<T>
{
    public T value;
    public static implicit operator T(Ref<T> r)
    {
        return r.value;
    }
}
