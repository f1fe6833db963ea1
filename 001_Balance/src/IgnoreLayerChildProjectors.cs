/*
 * At Start, copies ignoreLayers onto every Projector on this object and its active children.
 */
using UnityEngine;

public class IgnoreLayerChildProjectors : MonoBehaviour
{
    public LayerMask ignoreLayers;

    private void Start()
    {
        var projectors = this.GetComponentsInChildren<Projector>();

        foreach (var projector in projectors)
        {
            projector.ignoreLayers = ignoreLayers;
        }
    }
}
