/*
 * Numeric helpers for clamping, signs, rounding, stepping toward a target, range mapping and
 * swapping, including double versions of operations Mathf offers only for floats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MathfExt
{
	public static int ClampToZero (int val) {
		// Clamp tests value < min before value > max, so a negative input returns 0 and any other
		// input comes back unchanged: -3 gives 0, 5 gives 5.
		return Mathf.Clamp(val, 0, val);
	}

	public static float ClampToZero (float val) {
		return Mathf.Clamp(val, 0, val);
	}

	public static double ClampToZero (double val) {
		return MathfExt.Clamp(val, 0, val);
	}

	/// <summary>
	/// Zero counts as positive and returns 1.
	/// </summary>
	public static int Sign (int val) {
		if (val < 0) {
			return -1;
		} else {
			return 1;
		}
	}

	public static double Max(double a, double b) {
		// Returns b when the two are equal.
		return a <=b? b : a;
	}

	public static double MoveTowards(double current, double target, double maxDelta) {
		if (Math.Abs(target - current ) <= maxDelta) {
			return target;
		} else {
			// Steps exactly maxDelta toward target unless already within reach: current 0, target
			// 10, maxDelta 3 gives 3, and from 9 gives 10.
			return current + Math.Sign(target - current) * maxDelta;
		}
	}

	public static double Clamp(double value, double min, double max) {
		if (value < min) {
			value = min;
		} else if (value > max) {
			value = max;
		}
		return value;
	}

	public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T> {
		if (val.CompareTo(min) < 0) return min;
		else if(val.CompareTo(max) > 0) return max;
		else return val;
	}

	/// <summary>
	/// Both ends are inclusive, compared with the default comparer of T.
	/// </summary>
	public static bool IsBetween<T>(this T item, T start, T end) {
		return Comparer<T>.Default.Compare(item, start) >= 0
			&& Comparer<T>.Default.Compare(item, end) <= 0;
	}

	public static int RoundToInt(this double d) {
		// Rounds halves away from zero: 2.5 gives 3, -2.5 gives -3, 2.4 gives 2.
		return (int)(d >= 0 ? d + 0.5 : d - 0.5);
	}

	public static int RoundToInt(this float f) {
		return (int)(f >= 0 ? f + 0.5f : f - 0.5f);
	}

	public static float AngleLineToHorizontal(Vector2 from, Vector2 to) {
		// Angle in degrees of the direction from to toward from, measured from the positive x
		// axis: from (0, 1) and to (0, 0) give 90.
		return (Mathf.Atan2(from.y - to.y, from.x - to.x) * Mathf.Rad2Deg);
	}

	public static float ConvertToRange(float value, Range<float> from, Range<float> to) {
		// Linear map that also extrapolates outside from: 5 in 0..10 maps to 150 in 100..200, and
		// 15 maps to 250.
		return to.min + (to.max - to.min) * ((value - from.min) / (from.max - from.min));
	}

	public static void Swap<T>(ref T lvalue, ref T rvalue) {
		var tmp = lvalue;
		lvalue = rvalue;
		rvalue = tmp;
	}
}
