/*
 * Equipment worn as outerwear. Creating its object finds the character's child named by the
 * outerwear name, reuses or adds an equipment component there and initializes it. Heroes also
 * switch their jacket to this outerwear.
 */
using Balance;

public class Outerwear : Equipment
{
    public string OuterwearName { get; private set; }

    public float CoolingRateMultiplier { get; private set; }

    public bool SwitchOffWholeModel { get; private set; }

    public override EquipmentObject CreateEquipmentObj(Character character)
    {
        var go = character.transform.FindChildRecursively(OuterwearName).gameObject;
        EquipmentObject equipmentObj = go.GetComponent<EquipmentObject>();
        // An existing EquipmentObject of any type on that child is reused instead of adding a
        // second component.
        if (equipmentObj == null) equipmentObj = go.AddComponent<OuterwearObject>();
        equipmentObj.Init(character, this);
        
        if (character is Hero)
        {
            ((Hero)character).ChangeJacket(this);
        }

        return equipmentObj;
    }

    public override string GetTargetName()
    {
        return OuterwearName;
    }
}
