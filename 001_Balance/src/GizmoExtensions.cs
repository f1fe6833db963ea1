/*
 * Draws a Rect's four edges as gizmo lines, optionally passing each corner through
 * Isometric.isoProjection first; like any Gizmos call it only shows when run from OnDrawGizmos or
 * OnDrawGizmosSelected.
 */
using UnityEngine;

public static class GizmoExtensions
{
	public static void DrawGizmo (this Rect rect, bool isometric = false) {
		var r = rect;
		// Edges go left, right, bottom, then top, with z left at 0 for every corner.
		var p1 = new Vector3(r.xMin, r.yMin);
		var p2 = new Vector3(r.xMin, r.yMax);
		if (isometric) {
			Gizmos.DrawLine(Isometric.isoProjection(p1), Isometric.isoProjection(p2));
		} else {
			Gizmos.DrawLine(p1, p2);
		}

		p1 = new Vector3(r.xMax, r.yMin);
		p2 = new Vector3(r.xMax, r.yMax);
		if (isometric) {
			Gizmos.DrawLine(Isometric.isoProjection(p1), Isometric.isoProjection(p2));
		} else {
			Gizmos.DrawLine(p1, p2);
		}

		p1 = new Vector3(r.xMin, r.yMin);
		p2 = new Vector3(r.xMax, r.yMin);
		if (isometric) {
			Gizmos.DrawLine(Isometric.isoProjection(p1), Isometric.isoProjection(p2));
		} else {
			Gizmos.DrawLine(p1, p2);
		}

		p1 = new Vector3(r.xMin, r.yMax);
		p2 = new Vector3(r.xMax, r.yMax);
		if (isometric) {
			Gizmos.DrawLine(Isometric.isoProjection(p1), Isometric.isoProjection(p2));
		} else {
			Gizmos.DrawLine(p1, p2);
		}
	}
}
