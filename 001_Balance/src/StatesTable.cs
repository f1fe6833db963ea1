/*
 * Maps state names between two props. MapState with key set looks rows up by Key and returns
 * Value, and otherwise does the reverse. The first matching row wins, and an unmatched name comes
 * back unchanged: with row (a, b), a maps forward to b.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

public class StatesTable : global::Balance.BalanceObject<StatesTable>
{
    public bool AsIs
    {
        get;
        private set;
    }

    [InspectorHideIf("AsIs")]
    public List<KeyValuePair<string, string>> States
    {
        get;
        private set;
    }

    public string MapState(string from, bool key)
    {
        foreach (KeyValuePair<string, string> item in States)
        {
            if (key)
            {
                if (item.Key == from)
                {
                    return item.Value;
                }
            }
            else if (item.Value == from)
            {
                return item.Key;
            }
        }
        return from;
    }
}
