/*
 * Consumable item subtype that adds no members of its own.
 */
namespace Balance
{
    public class FoodItem : ConsumableItem
    {
    }
}
