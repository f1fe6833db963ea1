/*
 * Orders points clockwise around a centre, the winding the grid shapes use: by falling angle
 * from the centre, so around the origin (-1,0) comes first, then (0,1), (1,0) and (0,-1).
 */
using System.Collections.Generic;
using UnityEngine;

public class VectorComparator : IComparer<Vector2>
{
	private readonly Vector2 center;

	public VectorComparator(Vector2 center)
	{
		this.center = center;
	}

	public int Compare(Vector2 a, Vector2 b)
	{
		return Angle(b).CompareTo(Angle(a));
	}

	private float Angle(Vector2 point)
	{
		return Mathf.Atan2(point.y - center.y, point.x - center.x);
	}
}
