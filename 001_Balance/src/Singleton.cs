/// <summary>
/// Creates one T per type on the first Instance read; OverrideInstance replaces it, and passing
/// null makes the next read create a new one.
/// </summary>
public class Singleton<T> where T : new()
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new T();
            }
            return instance;
        }
    }

    public static void OverrideInstance(T newInstance)
    {
        instance = newInstance;
    }
}
