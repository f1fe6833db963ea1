/*
 * A shape made of rectangles. It gives outline points at an optional offset and iso-direction
 * normals, and can draw itself as gizmos.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IShapeContainer
{
	List<Rect> rectangles { get; }
	List<Vector2> GetPoints(float offset = 0f);
	List<IsoDirection> normals { get; }
	void OnDrawGizmos(Vector2 offset, Color c);
}
