/*
 * A room the floor generator grows on the pixel grid: its corners in clockwise order, the walls
 * between consecutive corners, a drawing colour and whether it may grow a partial wall next. The
 * walls share the corner objects, so moving a corner moves both walls that meet there.
 */
using System.Collections.Generic;
using ArcticBase.Util.Math;
using UnityEngine;

namespace ArcticBase.MonoBehaviours.Generator
{
  public class RoomG
  {
    public List<GridVector> corners;
    public List<RoomWall> walls;
    public Color color;
    public bool canSpawn;

    public RoomG(Color color, List<GridVector> corners)
    {
      this.color = color;
      this.corners = corners;
      BuildWalls(new GridVector(0, 0));
    }

    /// <summary>
    /// Pushes the room wall that runs between the segment's ends (in either direction) one step
    /// outwards. A segment that is not a wall of this room changes nothing.
    /// </summary>
    public void GrowWall(RoomWall segment)
    {
      var wall = walls.Find(w => (w.start == segment.start && w.end == segment.end) ||
                                 (w.start == segment.end && w.end == segment.start));
      if (wall == null) return;

      var step = wall.outwards.minimized;
      wall.start.x += step.x;
      wall.start.y += step.y;
      wall.end.x += step.x;
      wall.end.y += step.y;
      UpdateOutwards();
    }

    /// <summary>
    /// Splits the wall that holds the segment, so the segment becomes a wall of its own that can
    /// grow alone. Each segment end inside the wall becomes two corners on the same spot, which
    /// the growth then pulls apart into a short side wall. With a, s, t, b along the wall and the
    /// segment s..t, the corners become a, s, s, t, t, b.
    /// </summary>
    public void AddWall(RoomWall segment)
    {
      var wall = walls.Find(w => w.length > 0 && w.Contains(segment.start) && w.Contains(segment.end));
      if (wall == null) return;

      var near = segment.start;
      var far = segment.end;
      if (Distance(wall.start, near) > Distance(wall.start, far))
      {
        near = segment.end;
        far = segment.start;
      }

      var added = new List<GridVector>();
      if (near != wall.start)
      {
        added.Add(new GridVector(near.x, near.y));
        added.Add(new GridVector(near.x, near.y));
      }

      if (far != wall.end)
      {
        added.Add(new GridVector(far.x, far.y));
        added.Add(new GridVector(far.x, far.y));
      }

      corners.InsertRange(walls.IndexOf(wall) + 1, added);
      BuildWalls(wall.outwards);
    }

    private static int Distance(GridVector a, GridVector b)
    {
      return System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y);
    }

    /// <summary>
    /// Walls of zero length have no direction, so they take zeroOutwards until they grow.
    /// </summary>
    private void BuildWalls(GridVector zeroOutwards)
    {
      walls = new List<RoomWall>();
      for (var i = 0; i < corners.Count; i++)
      {
        walls.Add(new RoomWall(corners[i], corners[(i + 1) % corners.Count]) { outwards = zeroOutwards });
      }

      UpdateOutwards();
    }

    /// <summary>
    /// The outward side of each wall follows from the winding of the corners: for clockwise
    /// corners (negative signed area) it is the direction turned left, so the wall from (0,0) to
    /// (0,2) faces (-1,0).
    /// </summary>
    private void UpdateOutwards()
    {
      long area = 0;
      for (var i = 0; i < corners.Count; i++)
      {
        var a = corners[i];
        var b = corners[(i + 1) % corners.Count];
        area += (long)a.x * b.y - (long)b.x * a.y;
      }

      foreach (var wall in walls)
      {
        if (wall.length == 0) continue;

        var dx = System.Math.Sign(wall.end.x - wall.start.x);
        var dy = System.Math.Sign(wall.end.y - wall.start.y);
        wall.outwards = area < 0 ? new GridVector(-dy, dx) : new GridVector(dy, -dx);
      }
    }
  }
}
