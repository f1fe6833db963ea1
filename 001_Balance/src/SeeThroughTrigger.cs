using UnityEngine;

/// <summary>
/// SeeThrough Maintaner
/// For objects to hide a scene behind. (hide walls for example)
/// </summary>
public class SeeThroughTrigger : MonoBehaviour 
{
	/// <summary>
	/// Captured in Awake from this object, not from target, and restored to every renderer under
	/// target.
	/// </summary>
	int defaultLayer;

	public GameObject target;

	/// <summary>
	/// Target or this gameObject
	/// </summary>
	GameObject GetTarget()
	{
		return target != null ? target : gameObject;
	}
 
	void Awake()
	{
		defaultLayer = gameObject.layer;
	}

	/// <summary>
	/// Has layer SeeThrough
	/// </summary>
	void OnEnable()
	{
		SetEnabled(true);
	}
	/// <summary>
	/// Has default layer
	/// </summary>
	void OnDisable()
	{
		SetEnabled(false);
	}

    private void SetLayerForRenderRecursively(GameObject go, int layer)
    {
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            var child = go.transform.GetChild(i);
            SetLayerForRenderRecursively(child.gameObject, layer);
        }
        // Children are visited first; only objects with a Renderer change layer, so colliders and
        // empty parents keep theirs.
        if (go.GetComponent<Renderer>() == null)
            return;
        go.gameObject.layer = layer;
    }

    /// <summary>
    /// Calculate layer
    /// </summary>
    private void SetEnabled(bool enable)
	{
        int layer = !(enable) ? defaultLayer : LayerMask.NameToLayer("SeeThrough");
        SetLayerForRenderRecursively(GetTarget(), layer);
    }
}
