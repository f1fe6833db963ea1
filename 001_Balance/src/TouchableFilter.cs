/*
 * Invisible Graphic that catches touches inside its rect except those over filterTransform, which
 * pass to what lies beneath; without filterTransform it catches all.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchableFilter : Graphic
{
    public RectTransform filterTransform;

    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        if (!filterTransform)
            return true;

        return !RectTransformUtility.RectangleContainsScreenPoint(filterTransform, sp, eventCamera);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {}

    public override Material defaultMaterial{
        get {
            return null;
        }
    }
}
