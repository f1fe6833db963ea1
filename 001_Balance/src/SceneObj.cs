/*
 * Gives each T one cached scene instance, found with FindObjectOfType on first access or after the
 * cache is cleared.
 */
using UnityEngine;

public abstract class SceneObj<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// The field is static in a generic class, so each T has its own copy.
    /// </summary>
    private static T sceneInstance;

    public static T SceneInstance 
    {
        get
        {
            if (sceneInstance == null)
            {
                sceneInstance = FindObjectOfType(typeof(T)) as T;
                if (sceneInstance == null)
                {
                    LogModule<LogModuleConfigs.Global>.e("An instance of {0} is needed in the scene, but there is none.", typeof(T));
                }
            }

            return sceneInstance;
        }
    }

    public static T SceneInstanceSilent
    {
        get
        {
            if (sceneInstance == null)
            {
                sceneInstance = FindObjectOfType(typeof(T)) as T;
            }

            return sceneInstance;
        }
    }

    protected virtual void OnDestroy()
    {
        // Destroying any SceneObj<T> clears the cache, so the next access searches the scene
        // again.
        sceneInstance = null;
    }
}
