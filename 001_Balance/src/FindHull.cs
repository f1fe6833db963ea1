/*
 * Computes a convex hull of 2D points with QuickHull. The points with the lowest and highest x
 * start the hull and split the rest by side of the line between them. hullSet recursively inserts
 * the point farthest from each edge and drops the points enclosed by the new triangle. Example:
 * (0,0),(4,0),(2,3),(2,-1) yields [(2,-1),(0,0),(2,3),(4,0)], a cyclic order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hull
/// </summary>
public class FindHull
{
	private List<Vector2> quickHull(List<Vector2> points)
	{
		List<Vector2> m_hullPoints = new List<Vector2>();

		// Fewer than three points come back as the same list, unchanged.
		if (points.Count < 3)
		{
			return points;
		}

		int minX = -1, maxX = -1;
		float min = float.MaxValue, max = float.MinValue;

		for (int i = 0; i < points.Count; i++)
		{
			if (points[i].x < min)
			{
				min = points[i].x;
				minX = i;
			}

			if (points[i].x > max)
			{
				max = points[i].x;
				maxX = i;
			}
		}

		Vector2 A = points[minX];
		Vector2 B = points[maxX];
		m_hullPoints.Add(A);
		m_hullPoints.Add(B);

		// Removes the first element equal to each; the caller's list is altered.
		points.Remove(A);
		points.Remove(B);

		List<Vector2> leftSet = new List<Vector2>();
		List<Vector2> rightSet = new List<Vector2>();

		for (int i = 0; i < points.Count; i++)
		{
			Vector2 p = points[i];

			// A result of -1 means right of A→B or on the line; those points are hulled on the B→A
			// side.
			if (pointLocation(A, B, p) == -1)
			{
				leftSet.Add(p);
			}
			else
			{
				rightSet.Add(p);
			}
		}

		hullSet(A, B, rightSet, m_hullPoints);
		hullSet(B, A, leftSet, m_hullPoints);

		return m_hullPoints;

	}

	private float Distance(Vector2 A, Vector2 B, Vector2 C)
	{
		var ABx = B.x - A.x;
		var ABy = B.y - A.y;
		// Absolute cross product gives twice the triangle area, which is proportional to C's
		// distance from line AB; for A(0,0), B(4,0), C(2,3) it gives 12.
		float twiceArea = ABx * (A.y - C.y) - ABy * (A.x - C.x);
		if (twiceArea < 0)
		{
			twiceArea = -twiceArea;
		}

		return twiceArea;
	}

	private void hullSet(Vector2 A, Vector2 B, List<Vector2> set, List<Vector2> hull)
	{
		// Inserting just before B keeps each new point between A and B in the hull's cyclic order.
		int insertPosition = hull.IndexOf(B);
		if (set.Count == 0)
		{
			return;
		}

		if (set.Count == 1)
		{
			Vector2 p = set[0];
			set.Remove(p);
			hull.Insert(insertPosition, p);
			return;
		}

		float dist = float.MinValue;
		int furthestPoint = -1;
		for (int i = 0; i < set.Count; i++)
		{
			Vector2 p = set[i];
			float distance = Distance(A, B, p);
			if (distance > dist)
			{
				dist = distance;
				furthestPoint = i;
			}
		}

		Vector2 P = set[furthestPoint];
		set.RemoveAt(furthestPoint);
		hull.Insert(insertPosition, P);

		List<Vector2> leftSetAP = new List<Vector2>();
		// Points left of neither A→P nor P→B lie inside triangle A-P-B and are dropped.
		for (int i = 0; i < set.Count; i++)
		{
			Vector2 M = set[i];
			if (pointLocation(A, P, M) == 1)
			{
				leftSetAP.Add(M);
			}
		}

		List<Vector2> leftSetPB = new List<Vector2>();
		for (int i = 0; i < set.Count; i++)
		{
			Vector2 M = set[i];
			if (pointLocation(P, B, M) == 1)
			{
				leftSetPB.Add(M);
			}
		}

		hullSet(A, P, leftSetAP, hull);
		hullSet(P, B, leftSetPB, hull);

	}

	private float pointLocation(Vector2 A, Vector2 B, Vector2 P)
	{
		// Returns 1 only for a positive cross product, meaning P lies strictly left of A→B;
		// collinear points give -1.
		float cp1 = (B.x - A.x) * (P.y - A.y) - (B.y - A.y) * (P.x - A.x);
		return (cp1 > 0f) ? 1 : -1;
	}
}
