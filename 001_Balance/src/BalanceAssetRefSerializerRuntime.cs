/*
 * Write-only FullSerializer converter that turns an AssetRef into an object with assetBundleName,
 * assetPath and, when set, subAsset, which is the shape BalanceAssetRefDeserializer reads back.
 * GetAssetBundleNameForAssetPath derives a bundle name from an asset's folder under the BuiltIn or
 * Downloadable art directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullSerializer;
using UnityEngine;

public class BalanceAssetRefSerializerRuntime : fsConverter
{
    const string kAssetBundlesDir = "Assets/ArtResources";
    const string kBuiltIn = "BuiltIn";
    const string kDownloadable = "Downloadable";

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
        Balance.AssetRef assetRef = (Balance.AssetRef)instance;

        serialized = fsData.CreateDictionary();

        // A null ref becomes an empty object, which the deserializer treats as no reference.
        if (assetRef == null)
        {
            return fsResult.Success;
        }

        string assetPath = assetRef.assetPath;
        string assetBundleName = assetRef.assetBundleName;

        if (assetBundleName == null)
        {
            throw new System.ApplicationException(string.Format("Asset not located in any AssetBundle: {0}", assetPath));
        }

        var result = fsResult.Success;

        result += SerializeMember(serialized.AsDictionary, "assetBundleName", assetBundleName);
        result += SerializeMember(serialized.AsDictionary, "assetPath", assetPath);

        string subAsset = assetRef.subAsset;
        // Left out when empty, matching the deserializer's optional subAsset.
        if (!string.IsNullOrEmpty(subAsset))
        {
            result += SerializeMember(serialized.AsDictionary, "subAsset", subAsset);
        }

        return result;
    }

    public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
    {
        throw new System.ApplicationException("Only Serialize");
    }

    /// <summary>
    /// Returns null for paths outside both roots. The folders between the root and the file are
    /// pushed while walking up, so the stack yields them top-down; names are lowercased and joined
    /// while each ends with an underscore. Example:
    /// Assets/ArtResources/Downloadable/Heroes/Knight/k.prefab gives heroes, and
    /// Assets/ArtResources/BuiltIn/ui_/icons/a.png gives ui_icons.
    /// </summary>
    public static string GetAssetBundleNameForAssetPath(string assetPath)
    {
        const string kAssetBundlesBuiltInDirPath = kAssetBundlesDir + "/" + kBuiltIn;
        const string kAssetBundleDownloadableDirPath = kAssetBundlesDir + "/" + kDownloadable;

        DirectoryInfo config;
        if (assetPath.StartsWith(kAssetBundlesBuiltInDirPath))
        {
            config = new DirectoryInfo(kAssetBundlesBuiltInDirPath);
        }
        else if (assetPath.StartsWith(kAssetBundleDownloadableDirPath))
        {
            config = new DirectoryInfo(kAssetBundleDownloadableDirPath);
        }
        else
        {
            return null;
        }

        var filePath = new FileInfo(assetPath);

        var iterator = filePath.Directory;
        var folders = new Stack<string>();
        // Both relative paths resolve against the same working directory, so comparing FullName
        // finds the root folder.
        while (iterator != null && iterator.FullName != config.FullName)
        {
            folders.Push(iterator.Name);
            iterator = iterator.Parent;
        }
        if (iterator == null)
        {
            return null;
        }

        string assetBundleName = null;
        foreach (var folder in folders)
        {
            assetBundleName += folder.ToLowerInvariant();
            if (!folder.EndsWith("_"))
            {
                break;
            }
        }

        return assetBundleName;
    }
}
