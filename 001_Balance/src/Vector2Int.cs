/*
 * Integer 2D vector for grid cells and shape points. Conversions from floats truncate toward
 * zero, so (2.5, 3.5) becomes (2, 3); it converts implicitly to Vector2 and Vector3 (z = 0).
 */
using System;
using UnityEngine;

/// <summary>
/// Its coordinates are public mutable fields. Each arithmetic operator acts on the components one
/// by one. Equality compares both components, and the hash mixes both, so the struct can serve as a
/// dictionary or set key.
/// </summary>
public struct Vector2Int : IEquatable<Vector2Int>
{
    public int x;
    public int y;

    public Vector2Int(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// The casts truncate toward zero on negatives too, so (-2.5, -0.7) becomes (-2, 0).
    /// </summary>
    public Vector2Int(float x, float y)
    {
        this.x = (int)x;
        this.y = (int)y;
    }

    public int sqrMagnitude => x * x + y * y;

    public Vector2 ToVector2()
    {
        return new Vector2(x, y);
    }

    /// <summary>
    /// Euclidean distance rounded to the nearest int: (0,0) to (3,4) is 5, (0,0) to (1,1) is 1.
    /// </summary>
    public static int DistanceRoundInt(Vector2Int a, Vector2Int b)
    {
        return (int)Math.Round(Math.Sqrt((a - b).sqrMagnitude));
    }

    public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
    public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.x - b.x, a.y - b.y);
    public static Vector2Int operator -(Vector2Int a) => new Vector2Int(-a.x, -a.y);
    public static Vector2Int operator *(Vector2Int a, int d) => new Vector2Int(a.x * d, a.y * d);
    /// <summary>
    /// This goes through the float constructor, so it truncates: (3, 3) * 0.5f gives (1, 1).
    /// </summary>
    public static Vector2Int operator *(Vector2Int a, float d) => new Vector2Int(a.x * d, a.y * d);
    /// <summary>
    /// Integer division truncates toward zero: (-3, 5) / 2 gives (-1, 2), and d = 0 throws
    /// DivideByZeroException.
    /// </summary>
    public static Vector2Int operator /(Vector2Int a, int d) => new Vector2Int(a.x / d, a.y / d);
    public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

    public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2Int v) => new Vector3(v.x, v.y, 0f);
    /// <summary>
    /// This truncates, unlike IntVectorExtensions.ToIntVector, which rounds: (2.7, -1.2) becomes
    /// (2, -1).
    /// </summary>
    public static explicit operator Vector2Int(Vector2 v) => new Vector2Int(v.x, v.y);

    public bool Equals(Vector2Int other) => this == other;
    public override bool Equals(object obj) => obj is Vector2Int other && this == other;
    /// <summary>
    /// Equal vectors give equal hashes, as Equals and == require.
    /// </summary>
    public override int GetHashCode() => x * 73856093 ^ y * 19349663;
    public override string ToString() => "(" + x + ", " + y + ")";
}
