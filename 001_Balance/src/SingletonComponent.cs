/*
 * The first component of T to wake becomes Instance and runs AwakeSingleton; each later one
 * removes its own T component but keeps its game object.
 */
using UnityEngine;
using Logs.Internal;

public abstract class SingletonComponent<T> : MonoBehaviour where T : SingletonComponent<T>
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
            AwakeSingleton();
        }
        else
        {
            Destroy(GetComponent(typeof(T)));
        }
    }

    protected abstract void AwakeSingleton();
}
