/*
 * Base FullSerializer processor for objects assignable to T. OnValidate runs after serialization
 * only while BalanceHelpers.IsBuildingBalance is set. ThrowException throws in that mode but
 * otherwise only writes to Unity's error log.
 */
using System;
using FullSerializer;

public abstract class BalanceValidatorProcessor<T> : fsObjectProcessor where T:class
{
    public override bool CanProcess(Type type)
    {
        return typeof(T).IsAssignableFrom(type);
    }

    protected abstract void OnValidate(T instance);

    protected void ThrowException(string msg, params object[] args)
    {
        if (BalanceHelpers.IsBuildingBalance)
        {
            throw new System.Exception(String.Format(msg, args));
        }
        else
        {
            UnityEngine.Debug.LogErrorFormat(msg, args);
        }
    }

    public override void OnAfterSerialize(Type storageType, object instance, ref fsData data)
    {
        if (BalanceHelpers.IsBuildingBalance)
        {
            OnValidate(instance as T);
        }
    }
}
