/*
 * Lazily resolves one MonoBehaviour of type T per closed generic type, since the static fields are
 * separate for each T. The getter first searches the loaded scene, and if nothing is found it
 * creates a named GameObject, adds T, and keeps it across scene loads.
 */
using UnityEngine;

public class IsometricToolKitSingleton<T> : MonoBehaviour where T : MonoBehaviour {
    static T _instance;

    static object _lock = new object();
    static bool applicationIsQuitting = false;

    public static T Instance
    {
        get
        {
            // Once the application has started quitting, every later call returns null, even if an
            // instance still exists.
            if (applicationIsQuitting)
            {
                return null ;
            }
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // When several instances exist, the first one found is cached and returned and
                    // no new object is made.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "(singleton) " + typeof(T).ToString();

                        DontDestroyOnLoad(singleton);
                    }
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// Clears the cache only if this component is the cached one, so destroying an extra copy keeps
    /// the real instance.
    /// </summary>
    public void OnDestroy() {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void OnApplicationQuit() {
        applicationIsQuitting = true;
    }
}
