/*
 * Shortcuts for editing a Transform's position, scale, rotation and hierarchy. position,
 * localPosition and localScale are Vector3 structs returned by value, so one component can't be
 * assigned in place. The per-axis setters therefore read the current vector and write back a whole
 * new one.
 */
using UnityEngine;

public static class TransformExtensions
{
	public static void SetX(this Transform transform, float x)
	{
		var newPosition = new Vector3(x, transform.position.y, transform.position.z);
		transform.position = newPosition;
	}

	public static void SetY(this Transform transform, float y)
	{
		var newPosition = new Vector3(transform.position.x, y, transform.position.z);
		transform.position = newPosition;
	}

	public static void SetZ(this Transform transform, float z)
	{
		var newPosition = new Vector3(transform.position.x, transform.position.y, z);
		transform.position = newPosition;
	}

	public static void SetLocalX(this Transform transform, float x)
	{
		var newPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
		transform.localPosition = newPosition;
	}

	public static void SetLocalY(this Transform transform, float y)
	{
		var newPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
		transform.localPosition = newPosition;
	}

	public static void SetLocalZ(this Transform transform, float z)
	{
		var newPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
		transform.localPosition = newPosition;
	}

	/// <summary>
	/// Negating the world coordinate mirrors the object across the world plane where that axis is
	/// zero.
	/// </summary>
	public static void InvertX(this Transform transform)
	{
		var newPosition = new Vector3(-transform.position.x, transform.position.y, transform.position.z);
		transform.position = newPosition;
	}

	public static void InvertY(this Transform transform)
	{
		var newPosition = new Vector3(transform.position.x, -transform.position.y, transform.position.z);
		transform.position = newPosition;
	}

	public static void InvertZ(this Transform transform)
	{
		var newPosition = new Vector3(transform.position.x, transform.position.y, -transform.position.z);
		transform.position = newPosition;
	}

	public static void SetScaleX(this Transform transform, float scale)
	{
		var newScale = new Vector3(scale, transform.localScale.y, transform.localScale.z);
		transform.localScale = newScale;
	}

	public static void SetScaleY(this Transform transform, float scale)
	{
		var newScale = new Vector3(transform.localScale.x, scale, transform.localScale.z);
		transform.localScale = newScale;
	}

	public static void SetScaleZ(this Transform transform, float scale)
	{
		var newScale = new Vector3(transform.localScale.x, transform.localScale.y, scale);
		transform.localScale = newScale;
	}

	/// <summary>
	/// A negative scale component mirrors the object and its children along that local axis.
	/// </summary>
	public static void InvertScaleX(this Transform transform)
	{
		var newScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
		transform.localScale = newScale;
	}

	public static void InvertScaleY(this Transform transform)
	{
		var newScale = new Vector3(transform.localScale.x, -transform.localScale.y, transform.localScale.z);
		transform.localScale = newScale;
	}

	public static void InvertScaleZ(this Transform transform)
	{
		var newScale = new Vector3(transform.localScale.x, transform.localScale.y, -transform.localScale.z);
		transform.localScale = newScale;
	}

	/// <summary>
	/// Clamp the specified t, min and max.
	/// </summary>
	/// <param name="t">T (position).</param>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public static void ClampPosition(this Transform t, Vector3 min, Vector3 max)
	{
		// Clamps each world axis separately to its own bounds, so (5,-2,0) within (0,0,0) to
		// (3,3,3) becomes (3,0,0).
		var pos = t.position;
		pos = new Vector3(
			Mathf.Clamp(pos.x, min.x, max.x),
			Mathf.Clamp(pos.y, min.y, max.y),
			Mathf.Clamp(pos.z, min.z, max.z)
		);
		t.position = pos;
	}

	/// <summary>
	/// Multiplies rather than sets, so a factor of 0.5 halves the local Z scale on every call.
	/// </summary>
	public static void CompressZ(this Transform obj, float scaleFactor)
	{
		obj.localScale = new Vector3(obj.localScale.x, obj.localScale.y, obj.localScale.z * scaleFactor);
	}

	/// <summary>
	/// SetParent keeps the world pose by default and rewrites the local values. Restoring the saved
	/// local values afterward keeps the child's old offset, rotation and scale relative to the new
	/// parent instead.
	/// </summary>
	public static void SetParentWithPosition(this Transform child, Transform newParent)
	{
		var localPosition = child.localPosition;
		var localRotation = child.localRotation;
		var localScale = child.localScale;

		child.SetParent(newParent);

		child.localPosition = localPosition;
		child.localRotation = localRotation;
		child.localScale = localScale;
	}

	public static void DestroyAllChildren(this Transform parent, bool immediate = false)
	{
		// Counting down keeps indices valid when DestroyImmediate removes each child from the list
		// at once. Destroy waits until the end of the frame, so childCount does not change during
		// the loop.
		for (int i = parent.childCount - 1; i >= 0; --i)
		{
			var child = parent.GetChild(i);

			if (immediate)
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Depth-first search that checks the node itself before its children. It returns the first
	/// match in child order, or null.
	/// </summary>
	public static Transform FindChildRecursively(this Transform current, string name)
	{
		if (current.name == name)
		{
			return current;
		}

		for (int i = 0; i < current.childCount; ++i)
		{
			var child = FindChildRecursively(current.GetChild(i), name);
			if (child != null)
			{
				return child;
			}
		}

		return null;
	}

	/// <summary>
	/// Only descendants change; the transform it is called on keeps its own layer.
	/// </summary>
	public static void ChangeLayersRecursively(this Transform trans, string name)
	{
		foreach (Transform child in trans)
		{
			child.gameObject.layer = LayerMask.NameToLayer (name);
			ChangeLayersRecursively (child, name);
		}
	}

	public static void ResetPosition(this Transform trs)
	{
		trs.localPosition = Vector3.zero;
	}

	public static void ResetRotation(this Transform trs)
	{
		trs.localEulerAngles = Vector3.zero;
	}

	public static void ResetScale(this Transform trs)
	{
		trs.localScale = Vector3.one;
	}

	/// <summary>
	/// Resets local values only: zero position and rotation, and unit scale.
	/// </summary>
	public static void Reset(this Transform trs)
	{
		trs.ResetPosition();
		trs.ResetRotation();
		trs.ResetScale();
	}
}
