/*
 * Balance object holding additional scene and object names and integer grid points for a zone
 * border.
 */
using System.Collections.Generic;
using UnityEngine;
using Balance;

public class PredefinedObjectsConfig : BalanceObject<PredefinedObjectsConfig>
{
	public List<string> AdditionalScenes {get; private set;}

	public List<string> AdditionalObjects {get; private set;}

	public List<Vector2Int> ZoneBorder;
}
