/*
 * Destroys its whole GameObject in Awake when no CheatManager instance exists.
 */
using UnityEngine;

public class CheatObject : MonoBehaviour
{
    protected virtual void Awake()
    {
        if (!CheatManager.Enabled)
        {
            DestroyImmediate(gameObject);
        }
    }
}
