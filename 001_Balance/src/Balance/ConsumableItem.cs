/*
 * Item subtype for consumables; FoodItem derives from it.
 */
namespace Balance
{
    public class ConsumableItem : Item
    {
    }
}
