/*
 * Draws the named icon at this object's position in the Scene view.
 */
using UnityEngine;

public class DrawGizmo : MonoBehaviour 
{
	public string iconName = "iTweenIcon.tif";

	public void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, iconName, true);
	}
}
