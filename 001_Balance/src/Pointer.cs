/// <summary>
/// Wraps a value in a class so it can be shared by reference, starting with a new T.
/// </summary>
public class Pointer<T> where T : new()
{
	public Pointer()
	{
		data = new T();
	}

	public T data;
}
