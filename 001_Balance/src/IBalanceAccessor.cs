/*
 * Balance objects are fetched by type and name, as a list per type, or as a list of a derived
 * type. An overload takes a System.Type and gives a bool with the object in an out parameter.
 * Strings describe the version, the source and the data.
 */
using System.Collections.Generic;
using Balance;

/// <summary>
/// Доступ к статическим данным игры.
/// </summary>
public interface IBalanceAccessor
{
    string BalanceVersion { get; }
    string BalanceSourceWithVersion { get; }
    string BalanceDescription { get; }

    T GetBalanceObject<T>(string balanceObjectName) where T : BalanceObject;
    IList<T> GetBalanceObjects<T>() where T : BalanceObject;
    IList<TDerived> GetBalanceObjects<TDerived, T>() where TDerived : T where T : BalanceObject;
    bool GetBalanceObject(System.Type type, string balanceObjectName, out BalanceObject balanceObject);
}
