/*
 * A transformation rule that leaves position and scale unchanged and turns the prop about Y by a
 * random angle.
 */
using UnityEngine;

namespace DungeonArchitect
{
	public class RandomRotateYRule : TransformationRule
	{
		public override void GetTransform(
			PropSocket socket, IDungeonModel model, Matrix4x4 propTransform, System.Random random, 
			out Vector3 outPosition, out Quaternion outRotation, out Vector3 outScale)
		{
			outPosition = Vector3.zero;
			// Scaling the random value by 360 turns it into a yaw in degrees.
			outRotation = Quaternion.Euler(0, random.NextFloat() * 360, 0);
			outScale = Vector3.one;
		}
	}
}
