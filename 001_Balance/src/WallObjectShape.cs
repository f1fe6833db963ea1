using UnityEngine;

/// <summary>
/// Window, door or anything else which takes place on the wall.
/// </summary>
public class WallObjectShape
{
    /// <summary>
    /// Wall side and cell the object sits on.
    /// </summary>
    public GridAnchor anchor;
    public Vector2Int position;
}
