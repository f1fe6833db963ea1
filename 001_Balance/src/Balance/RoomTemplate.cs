/*
 * Balance asset pairing a room shape with the wall tile and door prefabs for that room.
 */
using FullInspector;
using UnityEngine;

namespace Balance
{
	public class RoomTemplate : BalanceObject<RoomTemplate>
	{
		[SerializeField]
		IShapeContainer shape;
		
		[SerializeField]
		AssetRef<WallTile> wallPrefab;
		
		[SerializeField]
		AssetRef<Door> doorPrefab;
	}
}
