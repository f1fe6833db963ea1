/*
 * Destroys this component in Awake whenever no CheatManager instance exists.
 */
using UnityEngine;

public class CheatComponent : MonoBehaviour
{
    protected virtual void Awake()
    {
        if (!CheatManager.Enabled)
        {
            DestroyImmediate(this);
        }
    }
}
