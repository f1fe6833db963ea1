/*
 * Editor test component: its Generate button gets zone corner points from FloorGenerator for a
 * texture, and its gizmos draw the corners as a closed green outline.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;
using ArcticBase.MonoBehaviours.Generator;

public class ZoneShapeTest : BaseBehavior
{
	public Texture2D shape;

	FloorGenerator gen;

	List<Vector2Int> corners;

	private void OnDrawGizmos()
	{
		if (corners == null)
			return;
		Gizmos.color = Color.green;
		DrawLines(corners);
	}

	void DrawLines(List<Vector2Int> positions)
	{
		for (int i = 0; i < positions.Count; i++)
		{
			Vector2Int pos = positions[i];
			Gizmos.DrawLine(pos.ToVector2(), positions[(i + 1) % positions.Count].ToVector2());
		}
	}

	[InspectorButton]
	void Generate()
	{
		corners = FloorGenerator.GetZoneShape(shape);
	}
}
