/*
 * Draws a flat editor box gizmo, green normally and red when selected, sized and offset in whole
 * grid cells.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

public class FurnitureSizeTest : BaseBehavior
{
    [SerializeField]
    private Vector2 size;
    [SerializeField]
    private Vector3 position;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        DrawGizmo();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        DrawGizmo();
    }

    private void DrawGizmo()
    {
        float size = B.worldGeneration.ArcticBaseConfig.GridCellSize;
        // Position is subtracted in cell units: with cell size 3, a position of (1,0,2) moves the
        // cube 3 back on x and 6 back on z.
        Vector3 pos = new Vector3(transform.position.x - position.x * size, transform.position.y - position.y * size,
            transform.position.z - position.z * size);
        Gizmos.DrawCube(pos, new Vector3(size*this.size.x, 0.1f, size * this.size.y));
    }
}
