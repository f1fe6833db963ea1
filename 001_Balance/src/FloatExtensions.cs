/*
 * Small float helpers: a zero test against Mathf.Epsilon and decimal truncation to a given number
 * of places.
 */
using UnityEngine;

public static class FloatExtensions {
	public const int roundingPresicion = 4;

	/// <summary>
	/// Checks float on approximate zero value.
	/// </summary>
	/// <returns><c>true</c>, if float is zero, <c>false</c> otherwise.</returns>
	/// <param name="d">parameter.</param>
	public static bool IsZero(this float d) {
		return Mathf.Abs(d) < Mathf.Epsilon;
	}

	public static float Round(this float value, int presicion = roundingPresicion) {
		var rndVal = Mathf.Pow(10, presicion);
		var val = value * rndVal;
		// The int cast drops the fraction toward zero, so 1.23456 at precision 4 becomes 12345.6,
		// then 12345, then 1.2345, and -1.23456 becomes -1.2345.
		val = (int)val / rndVal;
		return val;
	}
}
