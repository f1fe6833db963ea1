/*
 * One straight, axis-aligned wall of a generated room, from start to end on the pixel grid, with
 * outwards pointing away from the room. Shifting a wall by a vector moves copies of both ends.
 */
using ArcticBase.Util.Math;

namespace ArcticBase.MonoBehaviours.Generator
{
  public class RoomWall
  {
    public GridVector start;
    public GridVector end;
    public GridVector outwards;

    public RoomWall(GridVector start, GridVector end)
    {
      this.start = start;
      this.end = end;
      outwards = new GridVector(0, 0);
    }

    /// <summary>
    /// Steps from start to end: the wall from (2,1) to (2,5) has length 4.
    /// </summary>
    public int length
    {
      get { return System.Math.Abs(end.x - start.x) + System.Math.Abs(end.y - start.y); }
    }

    /// <summary>
    /// True when the point lies on the wall, ends included.
    /// </summary>
    public bool Contains(GridVector p)
    {
      return p.x >= System.Math.Min(start.x, end.x) && p.x <= System.Math.Max(start.x, end.x) &&
             p.y >= System.Math.Min(start.y, end.y) && p.y <= System.Math.Max(start.y, end.y);
    }

    /// <summary>
    /// Shortest first, for List.Sort.
    /// </summary>
    public static int CompareByLength(RoomWall a, RoomWall b)
    {
      return a.length.CompareTo(b.length);
    }

    public static RoomWall operator +(RoomWall wall, GridVector shift)
    {
      return new RoomWall(wall.start + shift, wall.end + shift) { outwards = wall.outwards };
    }

    public static RoomWall operator -(RoomWall wall, GridVector shift)
    {
      return new RoomWall(wall.start - shift, wall.end - shift) { outwards = wall.outwards };
    }
  }
}
