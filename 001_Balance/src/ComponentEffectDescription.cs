/*
 * Balance asset that names the prefab whose components an effect copies onto a target.
 */
using UnityEngine;
using Balance;

public class ComponentEffectDescription : BalanceObject<ComponentEffectDescription>
{
	[SerializeField]
	public AssetRef<GameObject> prefab;
}
