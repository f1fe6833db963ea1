/// <summary>
/// Places a wall: its grid anchor side, its room and its building.
/// </summary>
public class WallTransform
{
	public GridAnchor Anchor { get; set; }

	public RoomEntity Room { get; set; }

	public BuildingEntity Building { get; set; }
}
