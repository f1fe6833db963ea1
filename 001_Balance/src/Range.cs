/*
 * A serializable pair of bounds, min and max, of any value type; how the bounds are used
 * (inclusive, exclusive, random draw) is up to the caller.
 */
using System;

[Serializable]
public class Range<T>
{
	public T min;
	public T max;
}
