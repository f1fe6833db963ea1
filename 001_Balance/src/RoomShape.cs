/*
 * Room record within a building: its tag, grid border, prop rects, windows and the scene objects
 * made for it. Area is computed from the border on first read and then cached. The copy
 * constructor makes new copies of the border and the prop rects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomShape
{
    public RoomShape()
    {
        // Makes sure Windows is a non-null list; PropRects and DecorRects are not set here.
        Windows = Windows ?? new List<WallObjectShape>();
    }

    public RoomShape(RoomShape other)
        : this()
    {
        building = other.building;
        tag      = other.tag;
        border   = new GridShape(other.border);
        // Throws if other.PropRects is null. DecorRects and Windows are not copied, so the copy
        // keeps the empty Windows list from this().
        PropRects = other.PropRects.ConvertAll(propRect => new PropRect(propRect));
    }

    public List<PropRect> PropRects { get; private set; }

    public List<PropRect> DecorRects { get; private set; }

    public List<WallObjectShape> Windows { get; private set; }

    [HideInInspector]
    public BuildingShape building;

    public RoomTag tag;

    public GridShape border;

    public bool isFilled;

    public RoomEntity entity;

    [NonSerialized]
    public GameObject walls;

    [NonSerialized]
    public GameObject floor;

    [NonSerialized]
    public GameObject roof;

    [NonSerialized]
    public int lights;

    public int depthInBuilding = int.MaxValue;

    float? area;

    /// <summary>
    /// Sum of width times height over the border rectangles, cached on first read; rectangles 2x3
    /// and 4x1 give 10. Later border changes are not reflected, and the setter replaces the cached
    /// value.
    /// </summary>
    public float Area
    {
        get
        {
            if (!area.HasValue)
            {
                var rectangles = border.GetRectangles();
                area = rectangles.Sum(rectangle => rectangle.width * rectangle.height);
            }
            return area.Value;
        }

        set
        {
            area = value;
        }
    }

    /// <summary>
    /// The border point is taken relative to the border bounds centre, and the passed random
    /// supplies the second ToWorld argument within margin..1-margin. The result is offset by the
    /// position of the walls' parent, so walls must be assigned first.
    /// </summary>
    public Vector3 GetRandomPointIn(System.Random random, float margin = 0f)
    {
        var localPosition = border.GetRandomPointIn(R.game.random, new Vector2(margin, margin)) -
            border.GetBounds(0).center;
        return B.ABC.ToWorld(localPosition, random.Range(margin, 1f - margin)) + walls.transform.parent.position;
    }
}
