/*
 * Decides whether a wall lantern may be placed at a socket. A static dictionary, kept across
 * calls, records for each room the lantern template it uses and where its lamps stand. Each room
 * keeps one template, its lamp count follows its wall length and lamps keep a minimum spacing.
 * Across a building the number of distinct templates is limited. Sockets that are not room walls
 * pass, and custom buildings get no lanterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;
using DungeonArchitect;
using UnityEngine;

public class WallLanternGenerationRule : SelectorRule
{
	class RoomData
	{
		public string choosenTemp;
		public List<Vector3> lampPositions = new List<Vector3>();
	}

	/// <summary>
	/// Nothing shown here clears this dictionary, so room data persists between calls.
	/// </summary>
	static Dictionary<RoomEntity, RoomData> rooms = new Dictionary<RoomEntity, RoomData>();

	public override bool CanSelect(PropTypeData prop, PropSocket socket, Matrix4x4 propTransform, IDungeonModel model, System.Random random)
	{
		if (!(socket.model is WallTransform))
			return true;

		var r = ((WallTransform)socket.model).Room;
		if (r == null)
			return true;

		if (r.Shape.building.CustomBuilding)
			return false;

		// The inside probability is rolled for each socket before any room data is checked.
		if (B.worldGeneration.Light.InsideProbability < random.NextFloat())
			return false;

		var lampNum = B.worldGeneration.Light.MaxLightTypesInBuilding;

		var wall = r.Shape.border.GetGridLines();
		var wallLength = wall.Sum(line => line.Length);
		// Integer division: 25 wall tiles with one lamp per 10 tiles allows 2 lamps, and a room
		// with fewer wall tiles than that allows none.
		int lampCount = wallLength / B.worldGeneration.Light.OneLampPerTiles;

		var pos = propTransform.GetPosition();
		RoomData data;
		var templ = prop as GameObjectPropTypeData;
		string currentTemplateName = templ == null ? string.Empty : templ.Template.name;

		if (rooms.TryGetValue(r, out data))
		{
			// Later lamps in a room must use the template chosen for its first lamp.
			if (currentTemplateName != data.choosenTemp)
			{
				return false;
			}
			// The spacing is given in grid cells and is converted to world units by the cell size.
			var any = data.lampPositions.Count(posl => Vector3.Distance(pos, posl) < B.worldGeneration.Light.DistanceBetweenLamps * B.worldGeneration.ArcticBaseConfig.GridCellSize);
			// A lamp is added only while the room is under its count and no existing lamp is too
			// close.
			if (data.lampPositions.Count < lampCount && any == 0)
			{
				data.lampPositions.Add(pos);
				return true;
			}
		}
		else if (lampCount > 0)
		{
			// we don't have any light in this room!
			Dictionary<string, int> templatesInBuilidng = new Dictionary<string, int>();
			// Counts, for each chosen template, how many rooms of this building already use it.
			foreach (var room in r.Building.Rooms)
			{
				if (!rooms.ContainsKey(room))
					continue;
				var roomData = rooms[room];
				if (templatesInBuilidng.ContainsKey(roomData.choosenTemp))
				{
					templatesInBuilidng[roomData.choosenTemp]++;
				}
				else
				{
					templatesInBuilidng[roomData.choosenTemp] = 1;
				}
			}
			// A template the building does not use yet is refused once lampNum templates are in
			// use.
			if (!templatesInBuilidng.ContainsKey(currentTemplateName) && templatesInBuilidng.Count >= lampNum)
			{
				return false;
			}
			// Reusing a template used by a single room is allowed only when every template is used
			// once; with A used once and B twice, choosing A is refused.
			if (templatesInBuilidng.ContainsKey(currentTemplateName) && templatesInBuilidng[currentTemplateName] == 1)
			{
				if (!templatesInBuilidng.All(x => x.Value == 1))
				{
					return false;
				}
			}
			data = new RoomData();
			data.lampPositions.Add(pos);
			data.choosenTemp = currentTemplateName;
			rooms[r] = data;
			return true;
		}
		// Reached when the room is known but full or the spot is too close, or when the room's
		// lamp count is zero.
		return false;
	}
}
