/*
 * Wall piece whose WallTransform comes from the DungeonSceneProviderData model, read in Start with
 * a hard cast, and whose shadow mode shows or hides it.
 */
using DungeonArchitect;
using UnityEngine;
using UnityEngine.Rendering;

public class WallObject : MonoBehaviour
{
	private MeshRenderer mesh;

	public WallTransform Transform { get; private set; }

	private void Awake()
	{
		mesh = GetComponent<MeshRenderer>();
	}

	private void Start()
	{
		var o = GetComponent<DungeonSceneProviderData>();
		Transform = (WallTransform)o.model;
	}

	private void ShowHide(bool isHidden)
	{
		// A hidden wall is no longer drawn but still casts shadows.
		mesh.shadowCastingMode = isHidden ? ShadowCastingMode.ShadowsOnly : ShadowCastingMode.On;
	}
}
