/*
 * Each LateUpdate, after the frame's Update calls, forces one Euler angle of the transform to the
 * configured value and writes the other two back as read.
 */
using UnityEngine;

public class FixedEulersAngle : MonoBehaviour
{
	#region Fields

	[SerializeField]
	private float angle;

	[SerializeField]
	private Axis axis;

	#endregion

	#region Methods

	#region Monobehaviour

	private void LateUpdate()
	{
		var euler = this.transform.eulerAngles;
		switch (this.axis)
		{
		case Axis.x:
			euler.x = this.angle;
			break;
		case Axis.y:
			euler.y = this.angle;
			break;
		case Axis.z:
			euler.z = this.angle;
			break;
		}

		this.transform.eulerAngles = euler;
	}

	#endregion

	#endregion

	#region Nested

	private enum Axis
	{
		x,
		y,
		z
	}

	#endregion

}
