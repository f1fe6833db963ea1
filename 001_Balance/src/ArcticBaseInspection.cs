/*
 * Exposes two static flags through serialized instance properties, so editing any instance toggles
 * gizmo and loot drawing everywhere.
 */
using FullInspector;
using UnityEngine;

public class ArcticBaseInspection : BaseBehavior
{
	public static bool showGizmos;
	public static bool showLoot;

	[SerializeField]
	public bool ShowGizmos
	{
		get
		{
			return showGizmos;
		}
		set
		{
			showGizmos = value;
		}
	}

	[SerializeField]
	public bool ShowLoot
	{
		get
		{
			return showLoot;
		}
		set
		{
			showLoot = value;
		}
	}
}
