/*
 * Compares objects by identity only and ignores any Equals or GetHashCode overrides, for
 * dictionaries and sets keyed by instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// A comparer that will only treat an object as equal to another object if it is exactly the same reference.
/// </summary>
/// <typeparam name="T">The type of object to compare.</typeparam>
public class ObjectReferenceEqualityComparer<T> : EqualityComparer<T>
    where T : class
{
    private static IEqualityComparer<T> _defaultComparer;
    public static new IEqualityComparer<T> Default
    {
        get
        {
            // Created on first access; the new keyword hides EqualityComparer<T>.Default, which
            // would use the type's own equality.
            return _defaultComparer ?? (_defaultComparer = new ObjectReferenceEqualityComparer<T>());
        }
    }

    public override bool Equals(T x, T y)
    {
        return x == null ? y == null : object.ReferenceEquals(x, y);
    }

    public override int GetHashCode(T obj)
    {
        return RuntimeHelpers.GetHashCode(obj);
    }
}
