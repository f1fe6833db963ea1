/*
 * Debug view of a prop entity in the editor. Once SetPropEntity assigns the entity, OnDrawGizmos
 * draws half-transparent boxes over its solid box colliders, coloured by prop type. It also stacks
 * loot icons above the prop, and each part is gated by a static flag from ArcticBaseInspection.
 */
using FullInspector;
using UnityEngine;
using Balance;

public class PropInspection : BaseBehavior
{
	PropsEntity propEntity;

	[SerializeField]
	public GameObject Instance { get {return propEntity.Instance.gameObject;} }

	public Balance.CommonProps prop;

	void OnDrawGizmos()
	{
		if (propEntity == null)
			return;

		var colliders = GetComponentsInChildren<Collider>();

		if (ArcticBaseInspection.showGizmos)
		{
			switch (propEntity.type)
			{
				case PropsType.Lootable:
					Gizmos.color = Color.yellow;
					break;
				case PropsType.Utility:
					Gizmos.color = new Color(0.75f, 0.25f, 0.25f);
					break;
				case PropsType.Scenery:
					Gizmos.color = Color.cyan;
					break;
				default:
					// Any other type returns here, which also skips the loot icons below.
					return;
			}

			Color c = Gizmos.color;
			c.a = 0.5f;
			Gizmos.color = c;

			foreach (Collider col in colliders)
			{
				if (col.isTrigger)
					continue;

				var box = col as BoxCollider;

				if (box == null)
					continue;

				// The matrix is set per collider so the local center and size follow that
				// collider's transform.
				Gizmos.matrix = col.gameObject.transform.localToWorldMatrix;
				Gizmos.DrawCube(box.center, box.size);
			}
		}

		if (ArcticBaseInspection.showLoot)
		{
			var items = propEntity.LootItems(false);

			var firstCollider = colliders.Find(x => !x.isTrigger);

			Vector3 size;
			if (firstCollider != null)
			{
				size =  firstCollider.bounds.center;
				size.y = firstCollider.bounds.max.y;
			}
			else
			{
				size = gameObject.transform.position;
			}

			foreach (var item in items)
			{
				// Icons go one unit apart upward, starting one unit above the top of the first
				// solid collider.
				size.y += 1f;
				Gizmos.DrawIcon(size, item.Icon.texture.name + ".png", true);
			}
		}
	}

	public void SetPropEntity(PropsEntity e)
	{
		propEntity = e;
		prop = e.Props;
	}
}
