/*
 * Rotates this object about one chosen Euler axis to face along its movement in the XZ plane. When
 * its position changes between late updates, it sets that axis to the heading from the previous
 * position plus offset, negating the heading first if inverseRotation is set. The Angle property
 * reads and writes the same axis relative to offset.
 */
using UnityEngine;

public class LookAt2d : MonoBehaviour
{
	public enum Axis
	{
		x = 0,
		y = 1,
		z = 2
	}

	/// <summary>
	/// Starts at the world origin, so the first late update measures the heading from there unless
	/// Angle was set first.
	/// </summary>
	private Vector3 pos;

	[SerializeField]
	private float offset;

	[SerializeField]
	private Axis axis;

	[SerializeField]
	private bool inverseRotation;

	[SerializeField]
	private bool ignoreUpdatePosition;

	public void Init(Axis axis, float offset)
	{
		this.axis = axis;
		this.offset = offset;
	}

	public float Angle
	{
		get
		{
			Vector3 eulerAngles = transform.eulerAngles;
			switch (axis)
			{
			case Axis.x:
				return inverseRotation ? (offset - eulerAngles.x) : (eulerAngles.x - offset);
			case Axis.y:
				return inverseRotation ? (offset - eulerAngles.y) : (eulerAngles.y - offset);
			case Axis.z:
				return inverseRotation ? (offset - eulerAngles.z) : (eulerAngles.z - offset);
			default:
				return 0f;
			}
		}
		set
		{
			// Recording the position here stops the next late update from overwriting the angle
			// unless the object moves again.
			SetAngle(((!inverseRotation) ? value : (0f - value)) + offset);
			pos = transform.position;
		}
	}

	public float CalculateAngle(Vector3 point)
	{
		Vector3 position = transform.position;
		// Negated atan2 of the z and x differences in degrees; moving from the origin to (0,0,1)
		// gives -90, and to (1,0,0) gives 0.
		return (0f - Mathf.Atan2(position.z - point.z, transform.position.x - point.x)) * Mathf.Rad2Deg;
	}

	private void SetAngle(float angle)
	{
		Vector3 eulerAngles = transform.eulerAngles;
		switch (axis)
		{
		case Axis.x:
			eulerAngles.x = angle;
			break;
		case Axis.y:
			eulerAngles.y = angle;
			break;
		case Axis.z:
			eulerAngles.z = angle;
			break;
		}
		transform.eulerAngles = eulerAngles;
	}

	private void LateUpdate()
	{
		if (!ignoreUpdatePosition && !(pos == transform.position))
		{
			float angle = CalculateAngle(pos);
			if (inverseRotation)
			{
				angle *= -1f;
			}
			SetAngle(angle + offset);
			pos = transform.position;
		}
	}
}
