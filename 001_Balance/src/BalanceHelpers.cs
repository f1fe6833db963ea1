/*
 * Global switch: when true, validators run after serialization and throw on errors.
 */
using FullSerializer;

public static class BalanceHelpers
{
    public static bool IsBuildingBalance
    {
        get;
        set;
    }
}
