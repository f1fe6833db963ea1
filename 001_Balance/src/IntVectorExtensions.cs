/*
 * Turns a point of the ground plane into Dungeon Architect's grid cell: x stays x, the plane's y
 * becomes z, and the cell's y (height) is 0. Float points are rounded to the nearest cell.
 */
using System;
using DungeonArchitect;
using UnityEngine;

public static class IntVectorExtensions
{
	public static IntVector ToIntVector(this Vector2 point) {
		return new IntVector((int)Math.Round(point.x), 0, (int)Math.Round(point.y));
	}

	public static IntVector ToIntVector(this Vector2Int point) {
		return new IntVector(point.x, 0, point.y);
	}
}
