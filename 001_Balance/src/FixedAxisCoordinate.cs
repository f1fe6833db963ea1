/*
 * Each LateUpdate, after the frame's Update calls, forces one coordinate of the transform to the
 * configured value, overwriting any motion along that axis.
 */
using UnityEngine;

public class FixedAxisCoordinate : MonoBehaviour
{
	#region Fields

	[SerializeField]
	private float position;

	[SerializeField]
	private Axis axis;

	#endregion

	#region Methods
	#region Monobehaviour

	private void LateUpdate()
	{
		switch (this.axis)
		{
		case Axis.x:
			this.transform.SetX(this.position);
			break;
		case Axis.y:
			this.transform.SetY(this.position);
			break;
		case Axis.z:
			this.transform.SetZ(this.position);
			break;
		}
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
