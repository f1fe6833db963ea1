/*
 * Draws a GridShape's outline as editor gizmo lines, green normally and red when selected, at 3
 * units per grid step and at the set height, with each edge pushed sideways by extrude.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GridShapeGizmo : MonoBehaviour
{
    public GridShape gridShape = null;

    public float extrude;
    public float height;

    Vector3 ToVector3(Vector2Int v)
    {
        var size = 3f;
        return new Vector3(v.x * size, height, v.y * size);
    }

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
        if (gridShape == null)
            return;
        var points = gridShape.points;
        if (points == null) return;
        List<Vector3> extrudePoints = new List<Vector3>();
        for (int i = 0; i < points.Count; i++)
        {
            extrudePoints.Add(ToVector3(points[i]));
        }
        
        for (int i = 0; i < extrudePoints.Count; i++)
        {
            // Directions come from the unshifted points and each corner gets both adjoining
            // pushes; with every point at one height the push stays flat, so an edge along +x
            // moves by (0,0,-extrude).
            var first = ToVector3(points[i]);
            var second = ToVector3(points[(i + 1) % points.Count]);
            var direction = (second - first);
            var extrude = direction.normalized * this.extrude;
                var extrude2 = new Vector3(extrude.z, extrude.y, -extrude.x);
                extrudePoints[i] += extrude2;
                extrudePoints[(i + 1) % points.Count] += extrude2;

            
        }
        for (int i = 0; i < extrudePoints.Count; i++)
        {
            var first = extrudePoints[i];
            var second = extrudePoints[(i + 1) % points.Count];
            Gizmos.DrawLine(first, second);
        }
    }
}
