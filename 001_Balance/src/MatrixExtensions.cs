/*
 * Decomposes a transform matrix into scale, rotation and position and applies them to a Transform.
 * Scale is the length of each column of the upper 3x3, rotation uses the trace-based quaternion
 * formula, and position is read from the last column.
 */
using UnityEngine;

public static class MatrixExtensions
{
	public static void FromMatrix4x4(this Transform transform, Matrix4x4 matrix) {
		// Scale goes to localScale, but rotation and position are set in world space.
		transform.localScale = matrix.GetScale();
		transform.rotation = matrix.GetRotation();
		transform.position = matrix.GetPosition();
	}

	public static Quaternion GetRotation(this Matrix4x4 matrix) {
		Vector3 scale = matrix.GetScale();
		matrix.SetColumn(0, matrix.GetColumn(0) / scale.x);
		matrix.SetColumn(1, matrix.GetColumn(1) / scale.y);
		matrix.SetColumn(2, matrix.GetColumn(2) / scale.z);
		if (matrix.m00 + matrix.m11 + matrix.m22 <= 0f) {
			if (matrix.m00 > matrix.m11 && matrix.m00 > matrix.m22) {
				float t = Mathf.Sqrt(1f + matrix.m00 - matrix.m11 - matrix.m22) * 2;
				return new Quaternion(0.25f * t, (matrix.m01 + matrix.m10) / t, (matrix.m02 + matrix.m20) / t, (matrix.m21 - matrix.m12) / t);
			} else if (matrix.m11 > matrix.m22) {
				float t = Mathf.Sqrt(1f + matrix.m11 - matrix.m00 - matrix.m22) * 2;
				return new Quaternion((matrix.m01 + matrix.m10) / t, 0.25f * t, (matrix.m12 + matrix.m21) / t, (matrix.m02 - matrix.m20) / t);
			} else {
				float t = Mathf.Sqrt(1f + matrix.m22 - matrix.m00 - matrix.m11) * 2;
				return new Quaternion((matrix.m02 + matrix.m20) / t, (matrix.m12 + matrix.m21) / t, 0.25f * t, (matrix.m10 - matrix.m01) / t);
			}
		}
		// For the identity matrix the trace is 3, so qw = sqrt(4) / 2 = 1 and qx, qy, qz are 0.
		float qw = Mathf.Sqrt(1f + matrix.m00 + matrix.m11 + matrix.m22) / 2;
		float qx = (matrix.m21 - matrix.m12) / (4 * qw);
		float qy = (matrix.m02 - matrix.m20) / (4 * qw);
		float qz = (matrix.m10 - matrix.m01) / (4 * qw);
		return new Quaternion(qx, qy, qz, qw);
	}

	public static Vector3 GetPosition(this Matrix4x4 matrix) {
		float px = matrix.m03;
		float py = matrix.m13;
		float pz = matrix.m23;
		return new Vector3(px, py, pz);
	}

	public static Vector3 GetScale(this Matrix4x4 m) {
		float scaleX = Mathf.Sqrt(m.m00 * m.m00 + m.m10 * m.m10 + m.m20 * m.m20);
		float scaleY = Mathf.Sqrt(m.m01 * m.m01 + m.m11 * m.m11 + m.m21 * m.m21);
		float scaleZ = Mathf.Sqrt(m.m02 * m.m02 + m.m12 * m.m12 + m.m22 * m.m22);
		return new Vector3(scaleX, scaleY, scaleZ);
	}

}
