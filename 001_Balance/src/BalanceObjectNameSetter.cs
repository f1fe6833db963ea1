/*
 * FullSerializer processor that names balance objects after their keys: once a name-to-object
 * dictionary of the balance data has been read, each object's name is set to its key, so an
 * object found by name carries that name.
 */
using System;
using System.Collections.Generic;
using FullSerializer;

public class BalanceObjectNameSetter : fsObjectProcessor
{
    public override bool CanProcess(Type type)
    {
        return typeof(IDictionary<string, Balance.BalanceObject>).IsAssignableFrom(type);
    }

    public override void OnAfterDeserialize(Type storageType, object instance)
    {
        foreach (var pair in (IDictionary<string, Balance.BalanceObject>)instance)
        {
            // Null entries stay null.
            if (pair.Value != null)
            {
                pair.Value.name = pair.Key;
            }
        }
    }
}
