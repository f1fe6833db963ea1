/*
 * Distance between two points measured in the x/y plane only, with z left out: (0,0,5) and
 * (3,4,-2) are 5 apart.
 */
using UnityEngine;

namespace EngineExtensions
{
	public static class VectorExtensions
	{
		public static float DistanceIgnoreZ(this Vector3 from, Vector3 to)
		{
			return Vector2.Distance(new Vector2(from.x, from.y), new Vector2(to.x, to.y));
		}
	}
}
