/*
 * Wall tile whose WallTransform is read in Start. It stays null when the data component is missing
 * or holds another model type.
 */
using DungeonArchitect;
using UnityEngine;
using UnityEngine.Rendering;

public class WallTile : MonoBehaviour
{
	public WallTransform Transform { get; private set; }

	private void Start()
    {
		var m = GetComponent<DungeonSceneProviderData>();
		if (m == null)
		{
			return;
		}
		Transform = m.model as WallTransform;
	}
}
