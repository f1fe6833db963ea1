/*
 * Loads the one T asset from Resources on the first Instance read and keeps it for later reads.
 */
using FullInspector;
using UnityEngine;
using Logs.Internal;

public abstract class SingletonScriptableObject<T> : BaseScriptableObject where T : SingletonScriptableObject<T>
{
    private static T instance;

    protected SingletonScriptableObject()
    {
        CRTPChecker.Check<T>(this);
    }

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // Tries the full type name first, then the name with dots as folders (A.B becomes
                // A/B), then a final path, and throws if none loads.
                instance = Resources.Load<T>(typeof(T).FullName);
                if (instance == null)
                {
                    instance = Resources.Load<T>(typeof(T).FullName.Replace(".", "/"));
                }
                if (instance == null)
                {
                    instance = Resources.Load<T>(string.Empty);
                }
                if (instance == null)
                {
                    throw new System.Exception(string.Format("{0} not found in resources", typeof(T).FullName));
                }
            }

            return instance;
        }
    }
}
