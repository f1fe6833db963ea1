/*
 * A mutable integer point on the floor generator's pixel grid. It is a class, so a room's walls
 * can share their corner objects, and it compares by value, with null allowed on either side.
 */
namespace ArcticBase.Util.Math
{
  public class GridVector
  {
    public int x;
    public int y;

    public GridVector(int x, int y)
    {
      this.x = x;
      this.y = y;
    }

    /// <summary>
    /// One step in the same direction: each coordinate becomes its sign, so (0,5) gives (0,1).
    /// </summary>
    public GridVector minimized
    {
      get { return new GridVector(System.Math.Sign(x), System.Math.Sign(y)); }
    }

    public static GridVector operator +(GridVector a, GridVector b)
    {
      return new GridVector(a.x + b.x, a.y + b.y);
    }

    public static GridVector operator -(GridVector a, GridVector b)
    {
      return new GridVector(a.x - b.x, a.y - b.y);
    }

    public static bool operator ==(GridVector a, GridVector b)
    {
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
      return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(GridVector a, GridVector b)
    {
      return !(a == b);
    }

    public override bool Equals(object obj)
    {
      return this == obj as GridVector;
    }

    public override int GetHashCode()
    {
      return x * 397 ^ y;
    }
  }
}
