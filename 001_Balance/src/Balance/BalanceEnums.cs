/*
 * Small enums of the balance and its events.
 */
namespace Balance
{
    /// <summary>
    /// What happened to an item, as reported to item-changed conditions.
    /// </summary>
    public enum ItemChangedType
    {
        Add,
        Remove,
        Use,
        SetForUse,
        Lock,
        Unlock,
        InInventory
    }

    /// <summary>
    /// Kind of a prop, derived from its class (CommonProps.Type).
    /// </summary>
    public enum PropsType
    {
        None,
        Lootable,
        Utility,
        Scenery,
        Window,
        Door,
        Decor
    }

    public enum ZoneListType
    {
        Common,
        Final,
        Tutorial
    }

    /// <summary>
    /// Where a prop is placed in a room: in a left or right corner, by a wall, apart from walls, or
    /// anywhere.
    /// </summary>
    public enum Position
    {
        CornerLeft,
        CornerRight,
        FarWallStreet,
        NearWall,
        Apart,
        Random
    }

    public enum CharacterStatValue
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Whether a multi-condition needs any or all of its conditions met.
    /// </summary>
    public enum MultiConditionLogic
    {
        Any,
        All
    }

    /// <summary>
    /// The character stat that speeds up a task (Stats.GetSpeciality).
    /// </summary>
    public enum Speciality
    {
        Accuracy,
        Srtength,
        Intelligence
    }
}
