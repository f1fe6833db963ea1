/*
 * Stores a fixed, hand-designed building layout and turns it into a BuildingShape for world
 * generation. The ConfigurateBuilding button creates a scene object with a BuildingShapeSettings
 * component. That component loads the stored data into editable fields, draws it as gizmos, can
 * reorder outline points and, on SaveBuilding, writes the fields back and destroys itself.
 * GetShape builds a new shape from the stored outline and rooms, links doors to rooms by index and
 * marks the result as custom. RotateBuilding then turns doors and props along with the base
 * rotation. Rooms are referenced by their index in Rooms, with -1 meaning no room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using FullInspector;

public class SpecificBuildingShapeTemplate : BaseBuildingShapeTemplate
{
	[HideInInspector]
	public GridShape Building { get; set; }
	[HideInInspector]
	public List<RoomShape> Rooms { get; set; }
	/// <summary>
	/// Each pair holds the indexes in Rooms of two connected rooms.
	/// </summary>
	[HideInInspector]
	public List<KeyValuePair<int, int>> RoomConnections { get; set; }
	/// <summary>
	/// Maps each door to the indexes of the rooms on its two sides; -1 means no room on that side.
	/// </summary>
	[HideInInspector]
	public Dictionary<DoorShape, KeyValuePair<int, int>> InsideDoorShapes { get; set; }
	[HideInInspector]
	public Dictionary<DoorShape, KeyValuePair<int, int>> OutsideDoorShapes { get; set; }
	[HideInInspector]
	public List<WallObjectShape> Windows { get; set; }
	[HideInInspector]
	public Vector2Int Offset { get; set; }

	#region Building Storage Class

	/// <summary>
	/// Scene-side editor for one template; it lives only until SaveBuilding destroys its object.
	/// </summary>
	class BuildingShapeSettings : BaseBehavior
	{
		[SerializeField]
		GridShape building;
		[SerializeField]
		List<RoomShape> rooms;
		[SerializeField]
		List<KeyValuePair<int, int>> roomConnections;
		[SerializeField]
		Dictionary<DoorShape, KeyValuePair<int, int>> insideDoorShapes;
		[SerializeField]
		Dictionary<DoorShape, KeyValuePair<int, int>> outsideDoorShapes;
		[SerializeField]
		List<WallObjectShape> windows;
		[SerializeField]
		Vector2Int offset;

		SpecificBuildingShapeTemplate asset;

		public SpecificBuildingShapeTemplate Asset
		{
			get
			{
				return asset;
			}
			// The outline and rooms are rebuilt through their constructors, and the connection and
			// window lists are new lists. The two door dictionaries are the asset's own objects,
			// so door edits here reach the asset even before saving.
			set
			{
				asset = value;

				building = new GridShape(value.Building);
				rooms = value.Rooms.ConvertAll(
					room => new RoomShape(room)
				);
				roomConnections = new List<KeyValuePair<int, int>>(value.RoomConnections);
				insideDoorShapes = value.InsideDoorShapes;
				outsideDoorShapes = value.OutsideDoorShapes;
				windows = new List<WallObjectShape>(value.Windows);
				offset = value.Offset;
			}
		}

		/// <summary>
		/// Sorts the building outline and each room border with a VectorComparator built from that
		/// shape's CenterFloat. Point order matters because the gizmos and shapes join consecutive
		/// points as edges. Points pass through Vector2 for sorting and return as Vector2Int.
		/// </summary>
		[InspectorButton]
		void SortPoints()
		{
			List<Vector2> sortedPoints = building.points.ConvertAll(
				point => (Vector2)point
			);
			sortedPoints.Sort(new VectorComparator(building.CenterFloat));
			building.points = sortedPoints.ConvertAll(point => (Vector2Int)point);

			for (int i = 0; i < rooms.Count; i++)
			{
				sortedPoints = rooms[i].border.points.ConvertAll(
					point => (Vector2)point
				);
				sortedPoints.Sort(new VectorComparator(rooms[i].border.CenterFloat));
				rooms[i].border.points = sortedPoints.ConvertAll(point => (Vector2Int)point);
			}
		}

		/// <summary>
		/// Only the outline is handed back as a new GridShape; rooms, connections, doors and
		/// windows go back as the same objects. DestroyImmediate ends the edit session in edit
		/// mode, where deferred Destroy can't be used.
		/// </summary>
		[InspectorButton]
		void SaveBuilding()
		{
			Asset.Building = new GridShape(building);
			Asset.Rooms = rooms;
			Asset.RoomConnections = roomConnections;
			Asset.InsideDoorShapes = insideDoorShapes;
			Asset.OutsideDoorShapes = outsideDoorShapes;
			Asset.Windows = windows;
			Asset.Offset = offset;

			DestroyImmediate(gameObject);
		}

		/// <summary>
		/// Each outline is drawn as a closed loop: the modulo joins the last point to the first, so
		/// with 4 points index 3 connects back to index 0.
		/// </summary>
		void OnDrawGizmos()
		{
			int pointsCount = building.points.Count;
			var points = building.points;
			for (int i = 0; i < pointsCount; i++)
			{
				Vector3 point = points[i];
				Vector3 nextPoint = points[(i + 1) % pointsCount];
				Debug.DrawLine(point, nextPoint, Color.white);
			}

			for (int i = 0; i < rooms.Count; i++)
			{
				var roomPoints = rooms[i].border.points;
				for (int j = 0; j < roomPoints.Count; j++)
				{
					Vector3 point = roomPoints[j];
					Vector3 nextPoint = roomPoints[(j + 1) % roomPoints.Count];
					Color color;
					// Rooms 0 to 6 get colours by index and all later rooms are black; room 4 uses
					// Color.clear, which is fully transparent.
					switch (i)
					{
						case 0:
							color = Color.red;
							break;
						case 1:
							color = Color.blue;
							break;
						case 2:
							color = Color.green;
							break;
						case 3:
							color = Color.yellow;
							break;
						case 4:
							color = Color.clear;
							break;
						case 5:
							color = Color.cyan;
							break;
						case 6:
							color = Color.gray;
							break;
						default:
							color = Color.black;
							break;
					}
					Debug.DrawLine(point, nextPoint, color);
				}

				// Small spheres mark props that have a prop assigned; larger ones mark doors
				// (0.15) and windows (0.1).
				var porps = rooms[i].PropRects;
				for (int j = 0; j < porps.Count; j++)
					if (porps[j].prop != null)
						Gizmos.DrawSphere(porps[j].position, 0.05f);
			}
			foreach (var door in insideDoorShapes)
				Gizmos.DrawSphere(door.Key.gridPosition, 0.15f);

			foreach (var door in outsideDoorShapes)
				Gizmos.DrawSphere(door.Key.gridPosition, 0.15f);

			for (int i = 0; i < windows.Count; i++)
				Gizmos.DrawSphere(windows[i].position, 0.1f);
		}
	}

	#endregion Storage class

	protected override BuildingShape GetShape(int overrideRoomCount)
	{
		BuildingShape buildingShape = new BuildingShape
		{
			border = new GridShape(Building)
		};

		buildingShape.rooms = new List<RoomShape>(Rooms.Count);
		for (int i = 0; i < Rooms.Count; i++)
		{
			// The stored room's building is set before the room is cloned, and clones are added in
			// stored order, so stored indexes stay valid in buildingShape.rooms.
			Rooms[i].building = buildingShape;
			buildingShape.rooms.Add(new RoomShape(Rooms[i]));
		}

		//restore room connections
		List<RoomConnection> newRoomConnections = new List<RoomConnection>(RoomConnections.Count);
		for (int i = 0; i < RoomConnections.Count; i++)
			newRoomConnections.Add(new RoomConnection
			{
				roomA = buildingShape.rooms[RoomConnections[i].Key],
				roomB = buildingShape.rooms[RoomConnections[i].Value]
			});

		// This must run after the rooms list is filled, because PrepareDoorShapes looks up rooms
		// by index in it.
		buildingShape.OutsideDoorShapes = PrepareDoorShapes(OutsideDoorShapes, buildingShape);
		buildingShape.InsideDoorShapes = PrepareDoorShapes(InsideDoorShapes, buildingShape);

		buildingShape.CustomBuilding = true;
		buildingShape.Offset = Offset;

		return buildingShape;
	}

	/// <summary>
	/// Puts each door at the middle of its grid edge and sets its rooms from the index pair, with
	/// -1 giving null; an index outside the room list throws. For example, a door at grid (3,5)
	/// with angle 0 gets position (3,5.5), and with angle 90 it gets (3.5,5). The angle is
	/// truncated to int before the modulo, so 270 counts as horizontal. The result is a list of new
	/// DoorShapes built from the keys after they were updated.
	/// </summary>
	List<DoorShape> PrepareDoorShapes(Dictionary<DoorShape, KeyValuePair<int, int>> dict, BuildingShape shape)
	{
		foreach (var doorInRoomsRelation in dict)
		{
			DoorShape door = doorInRoomsRelation.Key;

			//door.angle % 180 == 0 - vertical door
			//else - horisonral door
			door.position = ((int)door.angle % 180 == 0) ? new Vector2(0, 0.5f) : new Vector2(0.5f, 0);

			door.position += door.gridPosition;
			door.roomA = doorInRoomsRelation.Value.Key == -1 ? null : shape.rooms[doorInRoomsRelation.Value.Key];
			door.roomB = doorInRoomsRelation.Value.Value == -1 ? null : shape.rooms[doorInRoomsRelation.Value.Value];
		}
		return dict.Keys.ToList().ConvertAll<DoorShape>(door => new DoorShape(door));
	}

	/// <summary>
	/// Creates a scene object named after this asset. Assigning Asset runs the setter, which loads
	/// this template into the editable fields.
	/// </summary>
	[InspectorButton]
	private void ConfigurateBuilding()
	{
		GameObject obj = new GameObject(name);
		BuildingShapeSettings settings = obj.AddComponent<BuildingShapeSettings>();
		settings.Asset = this;
	}

	/// <summary>
	/// After the base rotation, turns doors and props by the same angle about the outline's integer
	/// centre. Door angles accumulate: a 90° door rotated by 90 ends at 180, which
	/// PrepareDoorShapes' angle rule would read as vertical. Grid positions are rotated and then
	/// cast back to Vector2Int.
	/// </summary>
	protected override void RotateBuilding(BuildingShape building, float degree)
	{
		base.RotateBuilding(building, degree);

		Vector2 pivot = building.border.CenterInt;

		for (int i = 0; i < building.InsideDoorShapes.Count; i++)
		{
			building.InsideDoorShapes[i].angle += degree;
			building.InsideDoorShapes[i].gridPosition = (Vector2Int)RotatePoint(building.InsideDoorShapes[i].gridPosition, pivot, degree);
			building.InsideDoorShapes[i].position = RotatePoint(building.InsideDoorShapes[i].position, pivot, degree);
		}

		for (int i = 0; i < building.OutsideDoorShapes.Count; i++)
		{
			building.OutsideDoorShapes[i].angle += degree;
			building.OutsideDoorShapes[i].gridPosition = (Vector2Int)RotatePoint(building.OutsideDoorShapes[i].gridPosition, pivot, degree);
			building.OutsideDoorShapes[i].position = RotatePoint(building.OutsideDoorShapes[i].position, pivot, degree);
		}

		for (int i = 0; i < building.rooms.Count; i++)
		{
			for (int j = 0; j < building.rooms[i].PropRects.Count; j++)
			{
				building.rooms[i].PropRects[j].rotationAngle += degree;
				building.rooms[i].PropRects[j].position = RotatePoint(building.rooms[i].PropRects[j].position, pivot, degree);
			}
		}
	}
}
