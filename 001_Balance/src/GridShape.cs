/*
 * Holds a closed polygon of integer grid points, where the last point joins back to the first, and
 * derives geometry from it. Edges come out as GridLine or Line values, each with an anchor taken
 * from the edge direction turned a quarter counter-clockwise. GetRectangles cuts a polygon whose
 * edges alternate horizontal and vertical into rectangles, and ContainsPoint and the area-weighted
 * GetRandomPointIn build on that. Offset, scale and both extrude methods rewrite points in place,
 * so bounds, edges or rectangles taken earlier go stale.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class GridShape
{
    /// <summary>
    /// Corners in order; the default constructor leaves this null, so it must be set before any
    /// other call.
    /// </summary>
    public List<Vector2Int> points;

    public GridShape()
    {
    }

    public GridShape(GridShape other)
    {
        // A new list is made, so offsets and extrusions on the copy leave the source's list
        // untouched.
        points = new List<Vector2Int>(other.points);
    }

    public bool ContainsPoint(Vector2 point)
    {
        // The bounds test rejects cheaply before rectangles are built; Rect.Contains counts min
        // edges as inside and max edges as outside in both tests.
        return GetBounds().Contains(point) && GetRectangles().Any(rectangle => rectangle.Contains(point));
    }

    public Rect GetBounds(int offset = 0)
    {
        // Width is x2 - x1 with no +1, so points act as corners, not cells; corners (0,0) and
        // (4,2) with offset 1 give Rect(-1,-1,6,4).
        int x1 = int.MaxValue;
        int y1 = int.MaxValue;
        int x2 = int.MinValue;
        int y2 = int.MinValue;
        foreach (Vector2Int p in points)
        {
            x1 = p.x >= x1 ? x1 : p.x;
            y1 = p.y >= y1 ? y1 : p.y;
            x2 = p.x <= x2 ? x2 : p.x;
            y2 = p.y <= y2 ? y2 : p.y;
        }

        return new Rect(x1 - offset, y1 - offset, x2 - x1 + 2 * offset, y2 - y1 + 2 * offset);
    }

    /// <summary>
    /// Rotates each point by angle degrees about the unrotated bounds centre, takes the
    /// axis-aligned box of the results, pads it by offset and shifts it back. A 4 by 2 box from
    /// (0,0) turned 90 degrees with offset 0 gives Rect(1,-1,2,4): same centre (2,1), sides
    /// swapped.
    /// </summary>
    public Rect GetBoundsRotated(float offset, float angle = 0)
    {
        float x1 = float.MaxValue;
        float y1 = float.MaxValue;
        float x2 = float.MinValue;
        float y2 = float.MinValue;

        Vector2 center = GetBounds().center;
        Quaternion quat = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));

        foreach (Vector2Int p in points)
        {
            var newPoint = p.ToVector2() - center;
            newPoint = quat * new Vector3(newPoint.x, newPoint.y, 0);

            x1 = !(newPoint.x < x1) ? x1 : newPoint.x;
            y1 = !(newPoint.y < y1) ? y1 : newPoint.y;
            x2 = !(newPoint.x > x2) ? x2 : newPoint.x;
            y2 = !(newPoint.y > y2) ? y2 : newPoint.y;
        }

        return new Rect(x1 - offset + center.x, y1 - offset + center.y, x2 - x1 + 2 * offset, y2 - y1 + 2 * offset);
    }

    public Vector2Int CenterInt => (Vector2Int)CenterFloat;
    /// <summary>
    /// Middle of the bounding box, not the polygon's centroid, so for an L shape it can lie outside
    /// the shape.
    /// </summary>
    public Vector2 CenterFloat => GetBounds().center;

    public void ApplyOffset(Vector2Int offset)
    {
        for (int i = 0; i < points.Count; i++)
        {
            points[i] += offset;
        }
    }

    public void ApplyOffsetAndScale(Vector2Int offset, float scale)
    {
        for (int i = 0; i < points.Count; i++)
        {
            // Scales, adds the offset, then truncates: (3,1) with scale 0.5 and offset (1,1) gives
            // (2.5,1.5), stored as (2,1).
            points[i] = new Vector2Int((int)(points[i].x * scale + offset.x), (int)(points[i].y * scale + offset.y));
        }
    }

    /// <summary>
    /// Edge i runs from points[i] to the next point, the last wrapping to points[0]; (0,0) to (4,0)
    /// has direction (4,0), normal (0,4), and so anchor Up.
    /// </summary>
    public GridLine GetGridLine(int i)
    {
        Vector2Int pointsStart = points[i];
        Vector2Int pointsEnd = points[(i + 1) % points.Count];

        Vector2Int direction = pointsEnd - pointsStart;
        Vector2 anchorDir = new Vector2(-direction.y, direction.x); //normal
        GridAnchor anchor = GridAnchorFromDirection(anchorDir);

        return new GridLine
        {
            start = pointsStart,
            end = pointsEnd,
            anchor = anchor,
        };
    }

    public List<GridLine> GetGridLines()
    {
        var lines = new List<GridLine>();
        for (int i = 0; i < points.Count; i++)
        {
            lines.Add(GetGridLine(i));
        }

        return lines;
    }

    /// <summary>
    /// Same edges and anchors as GetGridLines, held as float Line values.
    /// </summary>
    public List<Line> GetLines()
    {
        var lines = new List<Line>();
        for (int i = 0; i < points.Count; i++)
        {
            Vector2Int pointsStart = points[i];
            Vector2Int pointsEnd = points[(i + 1) % points.Count];

            Vector2Int direction = pointsEnd - pointsStart;
            Vector2 anchorDir = new Vector2(-direction.y, direction.x); //normal
            GridAnchor anchor = GridAnchorFromDirection(anchorDir);

            lines.Add(new Line
            {
                start = pointsStart,
                end = pointsEnd,
                anchor = anchor,
            });
        }

        return lines;
    }

    /// <summary>
    /// Needs at least two points and alternating horizontal and vertical edges; offset is 0 when
    /// the first edge is horizontal, making even indices the horizontal ones. Each horizontal edge
    /// becomes a full-width sweep line at its y in verticalLines, and each vertical edge goes
    /// unchanged into horizontalLines.
    /// </summary>
    public List<Rect> GetRectangles()
    {
        List<GridLine> verticalLines = new List<GridLine>();
        List<GridLine> horizontalLines = new List<GridLine>();

        int minX = points.FindMin(x => x.x).x;
        int maxX = points.FindMax(x => x.x).x;

        int offset = (points[0].y == points[1].y)
            ? 0
            : 1;
        for (int i = 0; i < points.Count; i++)
        {
            if (i % 2 == offset)
            {
                verticalLines.Add(new GridLine
                {
                    start = new Vector2Int(minX, points[i].y),
                    end = new Vector2Int(maxX, points[i].y)
                });
            }
            else
            {
                horizontalLines.Add(new GridLine
                {
                    start = points[i],
                    end = points[(i + 1) % points.Count]
                });
            }
        }


        List<Rect> rectangles = new List<Rect>();
        // Sorting makes consecutive sweep lines bound one band, bottom to top, and edges get
        // walked left to right.
        verticalLines = verticalLines.OrderBy(x => x.start.y).ToList();
        horizontalLines = horizontalLines.OrderBy(x => x.start.x).ToList();

        for (int y = 0; y < verticalLines.Count - 1; y++)
        {
            GridLine current = verticalLines[y];
            GridLine next = verticalLines[y + 1];

            Vector2 first = Vector2.zero;
            bool started = false;
            // Edges crossing both sweep lines pair up left to right, the first opening a rectangle
            // and the next closing it. For (0,0),(4,0),(4,2),(0,2), edge x=0 opens at (0,0) and
            // edge x=4 closes with p1 (4,0) and p2 (4,2), giving Rect(0,0,4,2).
            foreach (GridLine horizontal in horizontalLines)
            {
                Vector2 p1 = Vector2.zero;
                Vector2 p2 = Vector2.zero;

                var intersects = LineSegementsIntersect(current.start, current.end, horizontal.start,
                                     horizontal.end,
                                     out p1)
                                 &&
                                 LineSegementsIntersect(next.start, next.end, horizontal.start, horizontal.end,
                                     out p2);

                // An edge that stops inside the band misses a sweep line and neither opens nor
                // closes a rectangle.
                if (!intersects)
                {
                    continue;
                }

                if (started)
                {
                    rectangles.Add(new Rect(first.x, first.y, p1.x - first.x, p2.y - p1.y));
                    started = false;
                }
                else
                {
                    first = p1;
                    started = true;
                }
            }
        }

        return rectangles;
    }

    /// <summary>
    /// Parametric test: t places the crossing along p to p2 and u along q to q2, both must lie in
    /// [0,1] with ends included, and parallel segments, overlapping or not, return false.
    /// </summary>
    private static bool LineSegementsIntersect(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2,
        out Vector2 intersection)
    {
        intersection = Vector2.zero;
        // line segments between p and p2 and q and q2
        var r = p2 - p;
        var s = q2 - q;
        var uNumerator = (q - p).Cross(r);
        var denominator = r.Cross(s);

        if (denominator.IsZero() && uNumerator.IsZero())
        {
            return false;
        }

        if (denominator.IsZero() && !uNumerator.IsZero())
        {
            return false;
        }

        var t = (q - p).Cross(s) / denominator;
        var u = (q - p).Cross(r) / denominator;

        if (!denominator.IsZero() && 0 <= t && t <= 1 && 0 <= u && u <= 1)
        {
            intersection = p + t * r;
            return true;
        }

        return false;
    }


    static Vector2 Intersect(Vector2 line1V1, Vector2 line1V2, Vector2 line2V1, Vector2 line2V2)
    {
        float a1 = line1V2.y - line1V1.y;
        float b1 = line1V2.x - line1V1.x;
        float c1 = a1 * line1V1.x + b1 * line1V1.y;

        float a2 = line2V2.y - line2V1.y;
        float b2 = line2V2.x - line2V1.x;
        float c2 = a2 * line2V1.x + b2 * line2V1.y;

        float det = a1 * b2 - a2 * b1;

        if (det == 0)
        {
            //Lines are parallel
            return Vector2.zero;
        }
        else
        {
            float x = (b2 * c1 - b1 * c2) / det;
            float y = (a1 * c2 - a2 * c1) / det;
            return new Vector2(x, y);
        }
    }

    /// <summary>
    /// Compares orientation only: true when both are Left or Right or both are not, so Up, Down and
    /// None all match one another.
    /// </summary>
    public static bool IsSameAnchor(GridAnchor a, GridAnchor b)
    {
        return (a == GridAnchor.Right || a == GridAnchor.Left) ==
               (b == GridAnchor.Right || b == GridAnchor.Left);
    }

    /// <summary>
    /// None and any value outside the four named ones map to None.
    /// </summary>
    public static GridAnchor ReversedAnchor(GridAnchor anchor)
    {
        switch (anchor)
        {
            case GridAnchor.Left:
                return GridAnchor.Right;
            case GridAnchor.Right:
                return GridAnchor.Left;
            case GridAnchor.Up:
                return GridAnchor.Down;
            case GridAnchor.Down:
                return GridAnchor.Up;
            default:
                return GridAnchor.None;
        }
    }

    public static float GridAnchorToAngle(GridAnchor anchor)
    {
        // The value whose number is 1 maps to 0 degrees and each following value adds 90.
        return ((int)anchor - 1) * 90;
    }

    /// <summary>
    /// x is checked before y, so a diagonal such as (1,1) gives Right; only a zero vector gives
    /// None.
    /// </summary>
    public static GridAnchor GridAnchorFromDirection(Vector2 dir)
    {
        if (dir.x > 0)
        {
            return GridAnchor.Right;
        }

        if (dir.x < 0)
        {
            return GridAnchor.Left;
        }

        if (dir.y > 0)
        {
            return GridAnchor.Up;
        }

        if (dir.y < 0)
        {
            return GridAnchor.Down;
        }

        return GridAnchor.None;
    }

    public static Vector2 GridAnchorToDirection(GridAnchor anchor)
    {
        switch (anchor)
        {
            case GridAnchor.Right:
                return new Vector2(1, 0);
            case GridAnchor.Down:
                return new Vector2(0, -1);
            case GridAnchor.Left:
                return new Vector2(-1, 0);
            case GridAnchor.Up:
                return new Vector2(0, 1);
            default:
                return new Vector2(0, 0);
        }
    }
    
    /// <summary>
    /// Pushes out only edges whose direction turned a quarter clockwise is +x or +y, moving both
    /// their ends by size. Directions are read from the original points while pushes land on a
    /// copy, so a shared corner takes both. Square (0,0),(2,0),(2,2),(0,2) with size 1 becomes
    /// (0,0),(3,0),(3,3),(0,3).
    /// </summary>
    public void ExtrudeFromDir(float size)
    {
        var oldPoints = points;
        var newPoints = new List<Vector2Int>();
        for (int i = 0; i < oldPoints.Count; i++)
        {
            newPoints.Add(oldPoints[i]);
        }
        
        for (int i = 0; i < newPoints.Count; i++)
        {
            var first = oldPoints[i];
            var second = oldPoints[(i + 1) % oldPoints.Count];
            var direction = (second.ToVector2() - first.ToVector2()).normalized;
            var extrude = new Vector2Int(direction.y, -direction.x);
            if (extrude == Vector2.right || extrude == Vector2.up)
            {
                extrude *= size;
                newPoints[i] += extrude;
                newPoints[(i + 1) % oldPoints.Count] += extrude;
            }
        }

        points = newPoints;
    }

    /// <summary>
    /// Every edge moves by size along its direction turned a quarter clockwise, truncated to int,
    /// and each corner takes both adjoining pushes. The square above grows to
    /// (-1,-1),(3,-1),(3,3),(-1,3); the same square listed in the other winding order shrinks
    /// instead.
    /// </summary>
    public void Extrude(int size)
    {
        var oldPoints = points;
        var newPoints = new List<Vector2Int>();
        for (int i = 0; i < oldPoints.Count; i++)
        {
            newPoints.Add(oldPoints[i]);
        }
        for (int i = 0; i < newPoints.Count; i++)
        {
            var first = oldPoints[i];
            var second = oldPoints[(i + 1) % oldPoints.Count];
            var direction = (second.ToVector2() - first.ToVector2()).normalized * (float)size;
            var extrude = new Vector2Int((int)direction.y, (int)-direction.x);

            newPoints[i] += extrude;
            newPoints[(i + 1) % oldPoints.Count] += extrude;
        }

        points = newPoints;
    }

    public Vector2 GetRandomPointOn(System.Random rnd)
    {
        // Each edge has the same chance whatever its length, so points on short edges come up more
        // densely.
        var i = rnd.Next(points.Count);
        return (Vector2)GetGridLine(i).GetRandomPointOnLine(rnd);
    }

    /// <summary>
    /// Picks a rectangle weighted by width times height, then a point kept offset away from its
    /// sides: for Rect(0,0,4,2) and offset (0.5,0.5), x is 0.5 + 3 × NextFloat and y is 0.5 + 1 ×
    /// NextFloat.
    /// </summary>
    public Vector2 GetRandomPointIn(System.Random rnd, Vector2 offset)
    {
        var rectangles = GetRectangles();
        var probabilityRectangle = rectangles.RandomChoiceProbability(rnd, r => r.width * r.height);
        return new Vector2(probabilityRectangle.x + offset.x + (probabilityRectangle.width - offset.x * 2) * rnd.NextFloat(),
            probabilityRectangle.y + offset.y + (probabilityRectangle.height - offset.y * 2) * rnd.NextFloat());
    }

    /// <summary>
    /// Returns the lowest-index edge whose box holds the point, ends included, so points[0] matches
    /// edge 0 before the closing edge; null when none does.
    /// </summary>
    public GridLine? FindLineByPoint(Vector2 point)
    {
        for (int i = 0; i < points.Count; i++)
        {
            var line = GetGridLine(i);
            if (line.ContainsPoint(point))
                return line;
        }

        return null;
    }
}

/// <summary>
/// Edge between two integer grid points; most members assume it is axis-aligned.
/// </summary>
public struct GridLine
{
    public Vector2Int start;
    public Vector2Int end;
    public GridAnchor anchor;

    public Vector2Int Min => new Vector2Int(Mathf.Min(start.x, end.x), Mathf.Min(start.y, end.y));

    public Vector2Int Max => new Vector2Int(Mathf.Max(start.x, end.x), Mathf.Max(start.y, end.y));

    public int Length => Vector2Int.DistanceRoundInt(end, start);

    /// <summary>
    /// Sign of each axis of end - start: (0,0) to (0,-5) gives (0,-1), and (0,0) to (3,4) gives
    /// (1,1).
    /// </summary>
    public Vector2Int GridDirection
    {
        get
        {
            var direction = end - start;
            return new Vector2Int(direction.x != 0 ? (int)Mathf.Sign(direction.x) : 0,
                direction.y != 0 ? (int)Mathf.Sign(direction.y) : 0);
        }
    }

    public bool IsZero => start == end;
    public bool IsGridLine => IsGridLineX || IsGridLineY;
    /// <summary>
    /// True when x stays constant; a zero-length line passes both this and IsGridLineY.
    /// </summary>
    public bool IsGridLineX => start.x == end.x;
    public bool IsGridLineY => start.y == end.y;

    /// <summary>
    /// Inclusive box test, exact for axis-aligned lines; for a diagonal, any point in its bounding
    /// box passes.
    /// </summary>
    public bool ContainsPoint(Vector2Int p)
    {
        int minX = Mathf.Min(start.x, end.x);
        int maxX = Mathf.Max(start.x, end.x);
        int minY = Mathf.Min(start.y, end.y);
        int maxY = Mathf.Max(start.y, end.y);

        return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
    }

    public bool ContainsPoint(Vector2 p)
    {
        int minX = Mathf.Min(start.x, end.x);
        int maxX = Mathf.Max(start.x, end.x);
        int minY = Mathf.Min(start.y, end.y);
        int maxY = Mathf.Max(start.y, end.y);

        return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
    }

    /// <summary>
    /// Overlap of two collinear axis-aligned lines, keeping l1's anchor: x=2 over y 0..5 and over y
    /// 3..8 share (2,3) to (2,5). Lines that only touch give a zero-length segment; anything else
    /// gives default, start and end both (0,0).
    /// </summary>
    public static GridLine GetGridSharedSegment(GridLine l1, GridLine l2)
    {
        if (!l1.IsGridLine || !l2.IsGridLine) return default(GridLine);

        if (l1.IsGridLineX && l2.IsGridLineX && l1.start.x == l2.start.x)
        {
            var first = Mathf.Min(l1.start.y, l1.end.y);
            var second = Mathf.Min(l2.start.y, l2.end.y);
            var overlapStart = Mathf.Max(first, second);
            var maxL1 = Mathf.Max(l1.start.y, l1.end.y);
            var maxL2 = Mathf.Max(l2.start.y, l2.end.y);
            var overlapEnd = Mathf.Min(maxL1, maxL2);
            if (overlapStart <= overlapEnd)
            {
                return new GridLine() {start = new Vector2Int(l1.start.x, overlapStart), end = new Vector2Int(l1.start.x, overlapEnd), anchor = l1.anchor};
            }
        }
        if (l1.IsGridLineY && l2.IsGridLineY && l1.start.y == l2.start.y)
        {
            var first = Mathf.Min(l1.start.x, l1.end.x);
            var second = Mathf.Min(l2.start.x, l2.end.x);
            var overlapStart = Mathf.Max(first, second);
            var maxL1 = Mathf.Max(l1.start.x, l1.end.x);
            var maxL2 = Mathf.Max(l2.start.x, l2.end.x);
            var overlapEnd = Mathf.Min(maxL1, maxL2);
            if (overlapStart <= overlapEnd)
            {
                return new GridLine() {start = new Vector2Int(overlapStart, l1.start.y), end = new Vector2Int(overlapEnd, l1.start.y), anchor = l1.anchor};
            }
        }

        return default(GridLine);
    }

    /// <summary>
    /// Varies x along minp.y unless x is constant, else y along minp.x; fromCorner trims both ends
    /// and the top loses one more, so (0,0) to (5,0) with fromCorner 1 calls rand.Range(1, 3).
    /// </summary>
    public Vector2Int GetRandomPointOnLine(System.Random rand, int fromCorner = 0)
    {
        var minp = Min;
        var maxp = Max;
        return !IsGridLineX
            ? new Vector2Int(rand.Range(minp.x + fromCorner, maxp.x - 1 - fromCorner), minp.y)
            : new Vector2Int(minp.x, rand.Range(minp.y + fromCorner, maxp.y - 1 - fromCorner));
    }

    /// <summary>
    /// Solves segment p1 to p2 at this line's fixed coordinate: line (2,0) to (2,4) with p1 (0,0)
    /// and p2 (4,4) gives y = 4 × 2 / 4 = 2, so (2,2). A crossing outside either segment returns
    /// (0,0).
    /// </summary>
    public Vector2 Crossing(Vector2 p1, Vector2 p2)
    {
        Vector2 min = new Vector2(Min.x, Min.y);
        Vector2 max = new Vector2(Max.x, Max.y);
        if (IsGridLineX)
        {
            var y = p1.y + (p2.y - p1.y) * (min.x - p1.x) / (p2.x - p1.x);
            if (y > Mathf.Max(min.y, max.y) || y < Mathf.Min(min.y, max.y) || y > Mathf.Max(p1.y, p2.y) ||
                y < Mathf.Min(p1.y, p2.y))
            {
                return new Vector2(0, 0);
            }

            return new Vector2(min.x, y);
        }
        else
        {
            var x = p1.x + (p2.x - p1.x) * (min.y - p1.y) / (p2.y - p1.y);
            if (x > Mathf.Max(min.x, max.x) || x < Mathf.Min(min.x, max.x) || x > Mathf.Max(p1.x, p2.x) ||
                x < Mathf.Min(p1.x, p2.x))
            {
                return new Vector2(0, 0);
            }

            return new Vector2(x, min.y);
        }
    }
}

/// <summary>
/// Float counterpart of GridLine produced by GetLines, without axis checks or sampling.
/// </summary>
public struct Line
{
    public Vector2 start;
    public Vector2 end;
    public GridAnchor anchor;

    public Vector2 Min => new Vector2(Mathf.Min(start.x, end.x), Mathf.Min(start.y, end.y));

    public Vector2 Max => new Vector2(Mathf.Max(start.x, end.x), Mathf.Max(start.y, end.y));

    public float Length => Vector2.Distance(end, start);

    public bool IsZero => start == end;

    public bool ContainsPoint(Vector2 p)
    {
        float minX = Mathf.Min(start.x, end.x);
        float maxX = Mathf.Max(start.x, end.x);
        float minY = Mathf.Min(start.y, end.y);
        float maxY = Mathf.Max(start.y, end.y);

        return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
    }
}
