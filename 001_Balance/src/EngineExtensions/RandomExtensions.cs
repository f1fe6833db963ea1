/*
 * Adds a coin flip to System.Random: Next(2) returns 0 or 1, so true comes up about half the time.
 * Range draws an int with both ends included.
 */
using System;

namespace EngineExtensions
{
	public static class RandomExtensions
	{
		public static bool NextBool(this Random rnd)
		{
			return rnd.Next(2) == 0;
		}

		public static int Range(Random rnd, int min, int max)
		{
			return max > min ? rnd.Next(min, max + 1) : min;
		}
	}
}
