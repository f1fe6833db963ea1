/*
 * Destroys its own GameObject as soon as this component is disabled or deactivated.
 */
using UnityEngine;

public class DestroyOnDisable : MonoBehaviour
{
    private void OnDisable()
    {
        Destroy(gameObject);
    }
}
