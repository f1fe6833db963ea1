/*
 * Holds a prop's placement, that is position, rotation, anchor, outdoor flag and colliders, with
 * Size giving the outer collider's footprint in grid cells.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropRect
{
    public float rotationAngle = 0;
    public Vector2 position;
    public Balance.CommonProps prop;
    public GridAnchor anchor;

    public bool outdoor = false;
    public BoxCollider exCollider;
    public List<BoxCollider> inCollider = new List<BoxCollider>();
    
    public GameObject colliderObject;
    public List<GameObject> attempts = new List<GameObject>();

    public PropRect()
    {
    }

    /// <summary>
    /// References are copied, so both share the colliders and the very same inCollider list;
    /// colliderObject stays null and attempts starts empty.
    /// </summary>
    public PropRect(PropRect other)
    {
        rotationAngle = other.rotationAngle;
        position = other.position;
        prop = other.prop;
        anchor = other.anchor;
        outdoor = other.outdoor;
        exCollider = other.exCollider;
        inCollider = other.inCollider;
    }
    
    /// <summary>
    /// Zero without an outer collider; a collider 6 on x and 3 on z with cell size 3 gives (2,1).
    /// </summary>
    public Vector2 Size => exCollider == null
        ? new Vector2()
        : new Vector2(exCollider.size.x / B.worldGeneration.ArcticBaseConfig.GridCellSize,             
            exCollider.size.z / B.worldGeneration.ArcticBaseConfig.GridCellSize);
}
