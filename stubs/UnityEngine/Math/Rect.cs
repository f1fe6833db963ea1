// Stand-in for UnityEngine.Rect: an axis-aligned 2D rectangle given by its corner (x, y) and size.
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        public Rect(Rect source)
            : this(source.x, source.y, source.width, source.height)
        {
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        /// <summary>Moves the left edge and keeps the right one.</summary>
        public float xMin
        {
            get { return x; }
            set { width += x - value; x = value; }
        }

        /// <summary>Moves the bottom edge and keeps the top one.</summary>
        public float yMin
        {
            get { return y; }
            set { height += y - value; y = value; }
        }

        public float xMax
        {
            get { return x + width; }
            set { width = value - x; }
        }

        public float yMax
        {
            get { return y + height; }
            set { height = value - y; }
        }

        public Vector2 position
        {
            get { return new Vector2(x, y); }
            set { x = value.x; y = value.y; }
        }

        public Vector2 size
        {
            get { return new Vector2(width, height); }
            set { width = value.x; height = value.y; }
        }

        public Vector2 center
        {
            get { return new Vector2(x + width / 2f, y + height / 2f); }
            set { x = value.x - width / 2f; y = value.y - height / 2f; }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
            set { xMin = value.x; yMin = value.y; }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
            set { xMax = value.x; yMax = value.y; }
        }

        /// <summary>True when the point lies inside; the min edges count as inside, the max edges do not.</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return Contains((Vector2)point);
        }

        public static bool operator ==(Rect a, Rect b)
        {
            return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        }

        public static bool operator !=(Rect a, Rect b) { return !(a == b); }

        /// <summary>
        /// Compares with ==, so a Rect holding a NaN is unequal even to itself here, while Unity's
        /// Equals compares the fields with float.Equals, under which NaN matches NaN.
        /// </summary>
        public override bool Equals(object other) { return other is Rect r && this == r; }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
    }
}
