/*
 * Holds the game's isometric math: a fixed 2x2 projection matrix and its inverse map between grid
 * space and screen space, and helpers map each IsoDirection to grid or projected axes, opposites
 * and pairings. The static fields depend on each other in declaration order: the inverse is
 * computed from projectionMatrix, and the static constructor runs after both are set, projecting
 * the North, West and Up grid directions into the three shared unit axes. All lookups are pure
 * switches, and any direction value they do not list falls through to a fixed default.
 */
using UnityEngine;

public class Isometric {
    public const float depthScaling = 1;

    [System.Serializable]
    public class Matrix2x2 {
        public float m00;
        public float m01;
        public float m10;
        public float m11;

        /// <summary>
        /// Treats v as a row vector, so x' = x*m00 + y*m10 and y' = x*m01 + y*m11; with
        /// projectionMatrix, (1,0) becomes (1, 0.68) and (0,1) becomes (-1, 0.68).
        /// </summary>
        public Vector2 MultiplyVector(Vector2 v) {
            return new Vector2(v.x * m00 + v.y * m10,
                       v.x * m01 + v.y * m11);
        }

        /// <summary>
        /// Builds a new matrix each time from the adjugate divided by the determinant; a
        /// determinant of zero gives infinite or NaN entries, because float division does not
        /// throw.
        /// </summary>
        public Matrix2x2 inverse {
            get {
                float mDet = m00 * m11 - m01 * m10;
                Matrix2x2 output = new Matrix2x2();
                output.m00 = m11 / mDet;
                output.m01 = -m01 / mDet;
                output.m10 = -m10 / mDet;
                output.m11 = m00 / mDet;
                return output;
            }
        }
    }

    /// <summary>
    /// The determinant is 1*0.68 - 0.68*(-1) = 1.36, so the inverse is about m00 = 0.5, m01 = -0.5,
    /// m10 = m11 = 0.735.
    /// </summary>
    public static readonly Matrix2x2 projectionMatrix = new Matrix2x2{ m00 = 1f, m01 = 0.68f, m10 = -1f, m11 = 0.68f };
    public static readonly Matrix2x2 inverseProjectionMatrix = projectionMatrix.inverse;

    static Isometric() {
        // North projects to (1, 0.68), which normalizes to about (0.827, 0.562); West projects to
        // (-1, 0.68), which normalizes to about (-0.827, 0.562).
        northSouthAxis = isoProjection(IsoDirectionToVectorDirection(IsoDirection.North)).normalized;
        westEastAxis = isoProjection(IsoDirectionToVectorDirection(IsoDirection.West)).normalized;
        upDownAxis = isoProjection(IsoDirectionToVectorDirection(IsoDirection.Up)).normalized;
    }

    /// <summary>
    /// Up shares Vector2.up with West, and Down shares Vector2.down with East, so their projected
    /// axes coincide.
    /// </summary>
    public static Vector2 IsoDirectionToVectorDirection(IsoDirection dir) {
        switch (dir)
        {
            case IsoDirection.North:
                return Vector2.right;

            case IsoDirection.East:
                return Vector2.down;

            case IsoDirection.South:
                return Vector2.left;

            case IsoDirection.West:
                return Vector2.up;

            case IsoDirection.Up:
                return Vector2.up;

            case IsoDirection.Down:
                return Vector2.down;

            default:
                return Vector2.zero;
        }
    }

    /// <summary>
    /// Returns the unprojected grid axis for the horizontal directions only; Up, Down and unlisted
    /// values give zero.
    /// </summary>
    public static Vector2 GetAxis(IsoDirection dir) {
        switch (dir)
        {		        
            case IsoDirection.North:
            case IsoDirection.South:
                return Vector2.right;

            case IsoDirection.East:
            case IsoDirection.West:
                return Vector2.up;
        }
            
        return Vector3.zero;
    }

    public static readonly Vector2 northSouthAxis;
    public static readonly Vector2 westEastAxis;
    public static readonly Vector2 upDownAxis;

    public static Vector2 GetIsometricAxis(IsoDirection dir) {
        switch (dir) {
            case IsoDirection.North:
            case IsoDirection.South:
                return northSouthAxis;
		        
            case IsoDirection.East:
            case IsoDirection.West:
                return westEastAxis;

            case IsoDirection.Up:
            case IsoDirection.Down:
                return upDownAxis;
        }
            
        return Vector3.zero;
    }

    /// <summary>
    /// North and West return the stored axes unchanged, while South and East return them negated,
    /// so opposite directions always give opposite vectors.
    /// </summary>
    public static Vector2 GetIsometricDirection(IsoDirection dir) {
        switch (dir) {
            case IsoDirection.North:
                return northSouthAxis;
            case IsoDirection.East:
                return westEastAxis * -1;
            case IsoDirection.South:
                return northSouthAxis * -1;
            case IsoDirection.West:
                return westEastAxis;
            case IsoDirection.Up:
                return upDownAxis;
            case IsoDirection.Down:
                return upDownAxis * -1;
        }
        return Vector3.zero;
    }

    public static bool isNorthSouthAxis(IsoDirection dir) {
        return dir == IsoDirection.North || dir == IsoDirection.South; 
    }

    public static bool isUpDownAxis(IsoDirection dir) {
        return dir == IsoDirection.Up || dir == IsoDirection.Down;
    }

    public static bool isWestEastAxis(IsoDirection dir) {
        return dir == IsoDirection.West || dir == IsoDirection.East;
    }

    /// <summary>
    /// opositeDirection matches each pair in only one order, so both argument orders are tried; two
    /// equal directions give false.
    /// </summary>
    public static bool isOpositeDirections(IsoDirection dir, IsoDirection other) {
        return opositeDirection(dir,other) || opositeDirection(other,dir);
    }

    public static IsoDirection GetOpositeDirection(IsoDirection dir) {
        switch (dir) {
            case IsoDirection.North:
                return IsoDirection.South;
            case IsoDirection.East:
                return IsoDirection.West;
            case IsoDirection.South:
                return IsoDirection.North;
            case IsoDirection.West:
                return IsoDirection.East;
            case IsoDirection.Up:
                return IsoDirection.Down;
            case IsoDirection.Down:
                return IsoDirection.Up;
        }
        return IsoDirection.Down;
    }

    /// <summary>
    /// Swaps North with West and East with South, so applying it twice gives back the input; Up and
    /// Down fall to North.
    /// </summary>
    public static IsoDirection GetOrtogonaleDirection(IsoDirection dir) {
        switch (dir) {
            case IsoDirection.North:
                return IsoDirection.West;
            case IsoDirection.East:
                return IsoDirection.South;
            case IsoDirection.South:
                return IsoDirection.East;
            case IsoDirection.West:
                return IsoDirection.North;
        }

        return IsoDirection.North;
    }

    /// <summary>
    /// Up and Down satisfy neither this test nor IsDownSideNormal.
    /// </summary>
    public static bool IsUpSideNormal(IsoDirection direction) {
        return direction == IsoDirection.North || direction == IsoDirection.West;
    }

    public static bool IsDownSideNormal(IsoDirection direction) {
        return direction == IsoDirection.South || direction == IsoDirection.East;
    }
    static bool opositeDirection(IsoDirection dir, IsoDirection other) {
        return dir == IsoDirection.North && other == IsoDirection.South ||
                dir == IsoDirection.West && other == IsoDirection.East ||
                dir == IsoDirection.Up && other == IsoDirection.Down;
    }

    public static Vector2 isoProjection(Vector2 pt) {
        return projectionMatrix.MultiplyVector(pt);
    }

    public static Vector2 inverseIsoProjection(Vector2 pt) {
        return inverseProjectionMatrix.MultiplyVector(pt);
    }
}
