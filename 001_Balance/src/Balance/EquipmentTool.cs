using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Equipment spawned from a prefab and attached at the bone named by DefaultBone.
    /// </summary>
    public abstract class EquipmentTool : Equipment
    {
        [SerializeField] private AssetRef<GameObject> obj;

		public string DefaultBone { get; private set; }

		public override EquipmentObject CreateEquipmentObj(Character character)
        {
            var go = Object.Instantiate(obj.asset);
            // Reuses the prefab's EquipmentObject if it has one, so each instance has exactly one.
            // The == null test here uses Unity's overloaded null check.
            var o = go.GetComponent<EquipmentObject>();
            if (o == null) o = go.AddComponent<EquipmentObject>();
            o.Init(character, this);
            return o;
        }

		public override string GetTargetName()
		{
			return DefaultBone;
		}
	}
}
