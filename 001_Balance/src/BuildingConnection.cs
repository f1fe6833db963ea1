/*
 * Pairs two buildings; IsSame matches the pair in either order, so a–b equals b–a.
 */
using UnityEngine;

public class BuildingConnection
{
	public BuildingShape a;
	public BuildingShape b;

	public bool IsSame(BuildingShape lvalue, BuildingShape rvalue)
	{
		return (a == lvalue && b == rvalue) || (a == rvalue && b == lvalue);
	}
}
