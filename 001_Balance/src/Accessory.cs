/// <summary>
/// Equipment worn in the accessory slot, with tool behaviour.
/// </summary>
public class Accessory : Balance.EquipmentTool
{
}
