/*
 * Answers gameplay lookups against the current BalanceInstance: single objects by exact type and
 * name, or typed lists of every object in a type's bucket. Lists are built once per requested
 * element type and kept in unboxedCache until SetBalanceInstance swaps the instance. That call
 * must therefore come before lookups can see new data. A missing instance, type or name is logged
 * and yields null, false or an empty list rather than an exception.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BalanceAccessor : IBalanceAccessor
{
    private BalanceInstance balanceInstance;
    /// <summary>
    /// Keyed by the requested element type only; the source bucket type is not part of the key. A
    /// later request for the same element type therefore gets the first list built, and empty lists
    /// built before an instance is set stay cached until SetBalanceInstance.
    /// </summary>
    private Dictionary<System.Type, System.Collections.IList> unboxedCache = new Dictionary<System.Type, System.Collections.IList>();

    public void SetBalanceInstance(BalanceInstance bInstance)
    {
        this.balanceInstance = bInstance;
        unboxedCache.Clear();
    }

    public void ClearAllAssetBundlesAssetRefs()
    {
        if( balanceInstance == null )
        {
            return;
        }
        
        // Dropping the object makes the next LoadAsset go back to the bundle; refs without bundle
        // fields, or marked DoNotUnload, keep theirs.
        foreach (var assetRef in balanceInstance.allAssetRefs)
        {
            if (assetRef.IsAssetBundleRefSet && !assetRef.DoNotUnload)
            {
                assetRef.assetRef = null;
            }
        }
    }

    public string BalanceVersion
    {
        get { return balanceInstance == null ? "Not set" : balanceInstance.Version; }
    }

    public string BalanceSourceWithVersion
    {
        get { return balanceInstance == null ? "Not set" : balanceInstance.SourceWithVersion; }
    }

    public string BalanceDescription
    {
        get { return balanceInstance == null ? "Not set" : balanceInstance.Description; }
    }

    public T GetBalanceObject<T>(string balanceObjectName) where T : Balance.BalanceObject
    {
        Balance.BalanceObject balanceObject;
        // Looks up the bucket for exactly T, so objects stored under a derived type are not found
        // through a base type.
        return GetBalanceObject(typeof(T), balanceObjectName, out balanceObject) ? (T)balanceObject : null;
    }

    public IList<T> GetBalanceObjects<T>() where T : Balance.BalanceObject
    {
        return GetBalanceObjects<T, T>();
    }

    private static readonly IList<Balance.BalanceObject> EmptyBalanceObjects = new List<Balance.BalanceObject>(0);

    public IList<TDerived> GetBalanceObjects<TDerived, T>() where TDerived : T where T : Balance.BalanceObject
    {
        System.Collections.IList result;
        if (unboxedCache.TryGetValue(typeof(TDerived), out result))
        {
            return (IList<TDerived>)result;
        }

        IEnumerable<Balance.BalanceObject> objects = EmptyBalanceObjects;
        if (balanceInstance != null)
        {
            Dictionary<string, Balance.BalanceObject> objectsByType;
            if (balanceInstance.data.Objects.TryGetValue(typeof(T), out objectsByType))
            {
                objects = objectsByType.Values;
            }
            else
            {
                Log.w("Balance objects of type {0} not found", typeof(T));
            }
        }
        else
        {
            Log.w("Balance instance is not set while trying to get balance objects");
        }

        // OfType filters the T bucket down to TDerived instances; the same list object is handed
        // to every later caller.
        var typedObjects = new List<TDerived>(objects.OfType<TDerived>());
        unboxedCache.Add(typeof(TDerived), typedObjects);

        return typedObjects;
    }

    class Log : LogModule<LogModuleConfigs.Application>
    {

    }

    public bool GetBalanceObject(System.Type type, string balanceObjectName, out Balance.BalanceObject balanceObject)
    {
        if (balanceInstance == null)
        {
            Log.w("Balance instance is not set while trying to get balance object");
            balanceObject = null;
            return false;
        }

        Dictionary<string, Balance.BalanceObject> objectsByType;
        if (!balanceInstance.data.Objects.TryGetValue(type, out objectsByType))
        {
            Log.w("Balance objects of type {0} not found", type);
            balanceObject = null;
            return false;
        }

        if (!objectsByType.TryGetValue(balanceObjectName, out balanceObject))
        {
            Log.w("Balance object of type {0} with name {1} not found", type, balanceObjectName);
            balanceObject = null;
            return false;
        }

        return true;
    }
}
