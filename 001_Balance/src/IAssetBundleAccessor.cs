/*
 * Reaches asset bundle content. It offers version, source and description strings and a map of
 * named sources. Assets load by bundle name and asset path, with an optional sub-asset, or through
 * Balance.AssetRef, either directly or as a coroutine-style IEnumerator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IAssetBundleAccessor
{
    string AssetBundlesVersion { get; }
    string AssetBundlesSourceWithVersion { get; }
    string AssetBundlesDescription { get; }
    Dictionary<string, string> AssetBundlesSources { get; }

    T Load<T>(string assetBundleName, string assetPath, string subAsset = null) where T : Object;
    void Load<T>(Balance.AssetRef<T> assetRef) where T : Object;
    IEnumerator LoadAsync<T>(Balance.AssetRef<T> assetRef) where T : Object;

    bool IsBundleLoaded(string assetBundleName);
}
