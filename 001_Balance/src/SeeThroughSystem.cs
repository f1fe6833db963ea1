/*
 * Camera component that lets the view see through the objects SeeThroughTrigger moves to the
 * SeeThrough layer: while enabled the camera leaves that layer out, and disabling it draws the layer
 * again.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SeeThroughSystem : MonoBehaviour
{
    private void OnEnable()
    {
        DrawSeeThroughLayer(false);
    }

    private void OnDisable()
    {
        DrawSeeThroughLayer(true);
    }

    private void DrawSeeThroughLayer(bool draw)
    {
        var camera = GetComponent<Camera>();
        int layerBit = 1 << LayerMask.NameToLayer("SeeThrough");
        camera.cullingMask = draw ? camera.cullingMask | layerBit : camera.cullingMask & ~layerBit;
    }
}
