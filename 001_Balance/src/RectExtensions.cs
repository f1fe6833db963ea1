/*
 * Geometry helpers on Unity's Rect that measure distance, test and compute overlaps, and list
 * corners. IntersectPoints builds on IntersectRect and EdgePoints to find where the edges of two
 * rectangles cross. The point-pair overloads first turn the two points into the axis-aligned box
 * they span.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public static class RectExtensions
{
	/// <summary>
	/// Gives the distance to the nearest point of the rect, or 0 inside or on the edge. For a rect
	/// at (0,0) sized 4x2 and the point (5,1), dx is 3-2=1 and dy is max(0,0-1)=0, so the result is
	/// 1.
	/// </summary>
	public static float Distance(this Rect rect, Vector2 point)
	{
		var center = rect.center;
		var dx = Mathf.Max(0, Mathf.Abs(point.x - center.x) - rect.width / 2);
		var dy = Mathf.Max(0, Mathf.Abs(point.y - center.y) - rect.height / 2);
		Vector2 distance = new Vector2(dx, dy);
		return distance.magnitude;
	}

	public static bool Intersect(this Rect rectA, Rect rectB)
	{
		// The comparisons are strict, so rects that only share an edge do not count as
		// intersecting.
		return rectA.x < rectB.x + rectB.width &&
			   rectB.x < rectA.x + rectA.width &&
			   rectA.y < rectB.y + rectB.height &&
			   rectB.y < rectA.y + rectA.height;
	}
	public static bool Intersect(this Rect rectA, Vector2 p1, Vector2 p2)
	{
		// Tests the box spanned by the two points, not the segment between them.
		var rectB = new Rect(Mathf.Min(p1.x, p2.x), Mathf.Min(p1.y, p2.y), Mathf.Abs(p1.x - p2.x), Mathf.Abs(p1.y - p2.y));
		
		return rectA.Intersect(rectB);
	}

	public static Rect IntersectRect(this Rect a, Rect b)
	{
		var points = new[]
		{
			Mathf.Max(a.x, b.x), Mathf.Min(a.x + a.width, b.x + b.width),
			Mathf.Max(a.y, b.y), Mathf.Min(a.y + a.height, b.y + b.height)
		};

		// Rects that only touch pass this check and give a zero-width or zero-height overlap.
		// Disjoint ones fall through to the all-zero Rect.
		if (points[1] >= points[0] && points[3] >= points[2])
		{
			return new Rect(points[0], points[2], points[1] - points[0], points[3] - points[2]);
		}

		else
		{
			return new Rect();
		}
	}

	public static Vector2[] EdgePoints(this Rect rect, bool isometric = false)
	{
		if (isometric)
		{
			return new[]
			{
				Isometric.isoProjection(new Vector2(rect.x, rect.y)),
				Isometric.isoProjection(new Vector2(rect.x + rect.width, rect.y)),
				Isometric.isoProjection(new Vector2(rect.x + rect.width, rect.y + rect.height)),
				Isometric.isoProjection(new Vector2(rect.x, rect.y + rect.height)),
			};
		}

		else
		{
			return new[]
			{
				new Vector2(rect.x, rect.y),
				new Vector2(rect.x + rect.width, rect.y),
				new Vector2(rect.x + rect.width, rect.y + rect.height),
				new Vector2(rect.x, rect.y + rect.height),
			};
		}
	}

	public static List<Vector2> IntersectPoints(this Rect a, Vector2 p1, Vector2 p2)
	{
		var b = new Rect(Mathf.Min(p1.x, p2.x), Mathf.Min(p1.y, p2.y), Mathf.Abs(p1.x - p2.x), Mathf.Abs(p1.y - p2.y));

		return a.IntersectPoints(b);
	}

	public static List<Vector2> IntersectPoints(this Rect a, Rect b)
	{
		var intersect = a.IntersectRect(b);

		if (intersect.width == 0 && intersect.height == 0 && intersect.x == 0 && intersect.y == 0)
		{
			return new List<Vector2>();
		}

		var result = new List<Vector2>(intersect.EdgePoints());

		var aEdges = a.EdgePoints();
		var bEdges = b.EdgePoints();

		// Drops overlap corners that exactly equal a corner of either input, leaving the points
		// where the edges cross. For a=(0,0,4,4) and b=(2,2,4,4), the corners (2,2) and (4,4) go
		// and (4,2) and (2,4) remain.
		result.RemoveAll(x => 
		{
			return aEdges.Contains(x) || bEdges.Contains(x);
		});

		return result;
	}

	public static bool ContainsExcludeEdge(this Rect a, Vector2 point)
	{
		return point.x > a.xMin &&
			point.x < a.xMax &&
			point.y > a.yMin &&
			point.y < a.yMax;
	}

	public static bool ContainsIncludeEdge(this Rect a, Vector2 point)
	{
		return point.x >= a.xMin &&
			point.x <= a.xMax &&
			point.y >= a.yMin &&
			point.y <= a.yMax;
	}
}
