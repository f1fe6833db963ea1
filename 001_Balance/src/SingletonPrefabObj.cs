/*
 * The first T to wake becomes Instance, survives scene loads and runs AwakeSingleton; any later
 * copy destroys its whole game object at once.
 */
using UnityEngine;
using Logs.Internal;

public abstract class SingletonPrefabObj<T> : MonoBehaviour where T : SingletonPrefabObj<T>
{
    private static T instance;

    public static T Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        if (instance == null)
        {
            CRTPChecker.Check<T>(this);
            instance = this as T;
            DontDestroyOnLoad(gameObject);
            AwakeSingleton();
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    protected abstract void AwakeSingleton();
}
