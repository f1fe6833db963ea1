/*
 * Invisible Graphic that draws no mesh but accepts every raycast inside its rect, so it catches
 * touches.
 */
using UnityEngine;
using UnityEngine.UI;

public class Touchable : Graphic
{
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return true;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {}

    public override Material defaultMaterial{
        get {
            return null;
        }
    }
}
