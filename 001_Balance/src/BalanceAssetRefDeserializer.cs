/*
 * FullSerializer converter that fills AssetRef bundle fields while balance data is read and
 * records every ref it fills, so BalanceLoader can attach the full set to the BalanceInstance. A
 * new converter is made per parse, so the list holds only one balance's refs.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class BalanceAssetRefDeserializer : fsConverter
{
    private const int kAllAssetRefsListCapacity = 10000;
    private List<Balance.AssetRef> allAssetRefs = new List<Balance.AssetRef>(kAllAssetRefsListCapacity);

    /// <summary>
    /// Duplicates collapse through AssetRef.Equals, so refs to the same bundle, path and sub-asset
    /// become one entry.
    /// </summary>
    public HashSet<Balance.AssetRef> GetAllAssetRefs() {
        return new HashSet<Balance.AssetRef>(allAssetRefs);
    }

    public override bool CanProcess(Type type)
    {
        return typeof(Balance.AssetRef).IsAssignableFrom(type);
    }

    public override bool RequestCycleSupport(Type storageType)
    {
        return false;
    }

    public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
    {
        throw new System.ApplicationException("Only Deserialize");
    }

    public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
    {
        Balance.AssetRef assetRef = (Balance.AssetRef)instance;

        var maybeAssetRef = data.AsDictionary;
        // An empty object means no reference: the fields stay empty and the ref is not recorded.
        if (maybeAssetRef.Count == 0)
        {
            return fsResult.Success;
        }

        var result = fsResult.Success;

        result += DeserializeMember(maybeAssetRef, "assetBundleName", out assetRef.assetBundleName);
        result += DeserializeMember(maybeAssetRef, "assetPath", out assetRef.assetPath);
        // subAsset is optional and keeps its empty default when absent.
        if (maybeAssetRef.ContainsKey("subAsset"))
        {
            result += DeserializeMember(maybeAssetRef, "subAsset", out assetRef.subAsset);
        }

        allAssetRefs.Add (assetRef);

        return result;
    }

    public override object CreateInstance(fsData data, Type storageType)
    {
        return Activator.CreateInstance(storageType);
    }
}
