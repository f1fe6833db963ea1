/*
 * FullSerializer processor that accepts World and types derived from it; after deserialization it
 * only runs the base hook.
 */
using System;
using FullSerializer;

public class WorldContextProcessor : fsObjectProcessor
{
    public override bool CanProcess(Type type)
    {
        return typeof(World).IsAssignableFrom(type);
    }

    public override void OnAfterDeserialize(Type storageType, object instance)
    {
        base.OnAfterDeserialize(storageType, instance);
    }
}
