/*
 * An outside wall cell that received a window: the marker cell id and the side of the wall it
 * faces. The default value means no such wall.
 */
public struct OutsideWall
{
	public int cellId;
	public GridAnchor anchor;
}
