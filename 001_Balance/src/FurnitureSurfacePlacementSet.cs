/*
 * Component with an inspector-assigned placement holder and a SetPlacement entry taking a props
 * entity.
 */
using UnityEngine;

public class FurnitureSurfacePlacementSet : MonoBehaviour
{
	[SerializeField]
	Transform placementHolder;

	public void SetPlacement(PropsEntity entity)
	{
		LogModule<LogModuleConfigs.Global>.e("Not implemented");
	}
}
