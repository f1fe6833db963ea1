/*
 * A transformation rule that keeps position and scale unchanged and turns the prop about Y in
 * quarter steps.
 */
using UnityEngine;

namespace DungeonArchitect
{
	public class RandomRotateYRule90 : TransformationRule
	{
		public override void GetTransform(
			PropSocket socket, IDungeonModel model, Matrix4x4 propTransform, System.Random random, 
			out Vector3 outPosition, out Quaternion outRotation, out Vector3 outScale)
		{
			outPosition = Vector3.zero;
			// Next(0, 4) returns 0 to 3 because the upper bound is exclusive, so the yaw is 0, 90,
			// 180 or 270.
			outRotation = Quaternion.Euler(0, random.Next(0, 4) * 90, 0);
			outScale = Vector3.one;
		}
	}
}
