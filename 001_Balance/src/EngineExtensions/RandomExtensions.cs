/*
 * Adds a coin flip to System.Random: Next(2) returns 0 or 1, so true comes up about half the time.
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
	}
}
