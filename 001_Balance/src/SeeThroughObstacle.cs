using UnityEngine;

/// <summary>
/// Component that sets to an object a Walls layer;
/// For roof or walls;
/// </summary>
public class SeeThroughObstacle : MonoBehaviour
{
	public GameObject target;

	public GameObject GetTarget()
	{
		return target != null ? target : gameObject;
	}

	/// <summary>
	///      Walls Layer
	/// </summary>
	private void SetOccluder(bool state)
	{
		// Applies to the target and all of its children.
		GetTarget().SetLayerRecursively(!state ? LayerMask.NameToLayer("Default") : LayerMask.NameToLayer("Walls"));
	}

	/// <summary>
	/// set to Walls 
	/// </summary>
	void OnEnable()
	{
		// Layer follows the enabled state: Walls while enabled, Default while disabled.
		SetOccluder(true);
	}

	/// <summary>
	/// set to Default
	/// </summary>
	void OnDisable()
	{
		SetOccluder(false);
	}
}
