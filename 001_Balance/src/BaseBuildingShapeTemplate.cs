/*
 * Base of the building shape templates a building template draws from. GetBuilding takes the
 * subclass's shape, turns it by a random quarter turn, moves it so its outline starts at (0,0),
 * paints its cells white into the texture that placement and zone outlines work on, and wraps it
 * in a street room: the outline grown by distance, the space kept free around the building.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseBuildingShapeTemplate : Balance.BalanceObject<BaseBuildingShapeTemplate>
{
	/// <summary>
	/// Cells kept clear around the building.
	/// </summary>
	public int distance;

	/// <summary>
	/// A new shape in template space; overrideRoomCount 0 keeps the template's own rooms.
	/// </summary>
	protected abstract BuildingShape GetShape(int overrideRoomCount);

	public BuildingShape GetBuilding(System.Random rand)
	{
		BuildingShape building = GetShape(0);
		building.distance = distance;
		building.rotationAngle = rand.Next(4) * 90;
		RotateBuilding(building, building.rotationAngle);

		Vector2Int min = (Vector2Int)building.border.GetBounds().min;
		building.ApplyOffset(-min);
		building.Offset += min;

		Rect bounds = building.border.GetBounds();
		building.texture = new Texture2D((int)bounds.width, (int)bounds.height);
		building.texture.name = name;
		building.texture.filterMode = FilterMode.Point;
		for (int i = 0; i < building.texture.width; i++)
		{
			for (int j = 0; j < building.texture.height; j++)
			{
				bool inside = building.border.ContainsPoint(new Vector2(i + 0.5f, j + 0.5f));
				building.texture.SetPixel(i, j, inside ? Color.white : Color.clear);
			}
		}
		building.texture.Apply();

		building.streetRoom = new RoomShape { building = building, border = new GridShape(building.border) };
		// Extrude moves edges along their right-hand normal, which points into a clockwise outline,
		// so a negative size grows it.
		building.streetRoom.border.Extrude(-distance);
		return building;
	}

	/// <summary>
	/// Turns the outline and the room borders clockwise by degree about the outline's integer centre.
	/// </summary>
	protected virtual void RotateBuilding(BuildingShape building, float degree)
	{
		Vector2 pivot = building.border.CenterInt;
		List<GridShape> shapes = building.rooms.ConvertAll(room => room.border);
		shapes.Add(building.border);
		foreach (GridShape shape in shapes)
			shape.points = shape.points.ConvertAll(point => (Vector2Int)RotatePoint(point, pivot, degree));
	}

	/// <summary>
	/// Clockwise as seen from above with y as north, the way yaw angles turn: (1,0) by 90 about the
	/// origin gives (0,-1). Sine and cosine are rounded so quarter turns land on whole cells.
	/// </summary>
	protected static Vector2 RotatePoint(Vector2 point, Vector2 pivot, float degree)
	{
		double rad = degree * System.Math.PI / 180;
		float cos = (float)System.Math.Round(System.Math.Cos(rad), 6);
		float sin = (float)System.Math.Round(System.Math.Sin(rad), 6);
		Vector2 d = point - pivot;
		return pivot + new Vector2(d.x * cos + d.y * sin, -d.x * sin + d.y * cos);
	}
}
