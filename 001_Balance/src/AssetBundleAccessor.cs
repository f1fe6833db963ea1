/*
 * Serves assets from the bundles held by an AssetBundlesInstance, which must be handed in through
 * SetAssetBundlesInstance before anything loads. A bundle is looked up by name in that instance's
 * dictionary, then an asset is fetched by path, either blocking with Load or as a coroutine with
 * LoadAsync, and written into an AssetRef. Component types go through their prefab GameObject, and
 * a set subAsset picks one named sub-asset. ValidateAssetRefs checks in advance that every
 * referenced bundle is loaded and holds its asset path, and the info properties report the
 * instance's version and sources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * @brief Provides runtime asset bundle access
 */
public class AssetBundleAccessor : SingletonComponent<AssetBundleAccessor>, IAssetBundleAccessor {
    class Log : LogModule<LogModuleConfigs.Application> {
    }

    /// <summary>
    /// Null until SetAssetBundlesInstance is called; every member checks it first, and loads do
    /// nothing while it is null.
    /// </summary>
    AssetBundlesInstance assetBundlesInstance;

    protected override void AwakeSingleton() {
    }

    /**
     * @brief Sets the asset bundles instance that is used during asset bundle access
     * @remark AssetBundleLoader automatically calls this method when the asset bundles are loaded
     */
    public void SetAssetBundlesInstance(AssetBundlesInstance assetBundlesInstance) {
        this.assetBundlesInstance = assetBundlesInstance;
    }

    /**
     * @brief Asset bundles instance version
     */
    public string AssetBundlesVersion {
        // Reports "Not set" instead of throwing while no instance is set.
        get { return assetBundlesInstance == null ? "Not set" : assetBundlesInstance.Version; }
    }

    /**
     * @brief Full source address (server:version)
     */
    public string AssetBundlesSourceWithVersion {
        get { return assetBundlesInstance == null ? "Not set" : assetBundlesInstance.SourceWithVersion; }
    }

    /**
     * @brief Asset bundles instance description
     */
    public string AssetBundlesDescription {
        get { return assetBundlesInstance == null ? "Not set" : assetBundlesInstance.Description; }
    }

    /**
     * @brief Asset bundles sources from each bundles were loaded
     */
    public Dictionary<string, string> AssetBundlesSources {
        // Returns null, not an empty dictionary, when no instance is set.
        get { return assetBundlesInstance == null ? null : assetBundlesInstance.sources; }
    }

    /**
     * @brief Loads an asset at runtime
     * @param assetBundleName Name of the asset bundle
     * @param assetPath Path of the asset
     * @param subAsset Sub asset name
     */
    public T Load<T>(string assetBundleName, string assetPath, string subAsset = null) where T : Object {
        Balance.AssetRef<T> assetRef = new Balance.AssetRef<T>();
        // Bundle names are lowercased here and in IsBundleLoaded, but the AssetRef overloads look
        // the name up as given, so refs passed to them directly need lowercase names.
        assetRef.assetBundleName = assetBundleName.ToLowerInvariant();
        assetRef.assetPath = assetPath;
        // A null subAsset becomes empty, which sends the load down the whole-asset branch instead
        // of the sub-asset search.
        assetRef.subAsset = subAsset ?? string.Empty;
        Load(assetRef);
        return assetRef.asset;
    }

    /**
     * @brief Loads an asset at runtime
     * @param assetRef Fills the references's asset field with the object
     */
    public void Load<T>(Balance.AssetRef<T> assetRef) where T : Object {
        // Returns without touching assetRef when nothing is set, so its earlier value stays.
        if (assetBundlesInstance == null || !assetRef.IsAssetBundleRefSet)
            return;

        AssetBundle assetBundle;
        if (!assetBundlesInstance.assetBundles.TryGetValue(assetRef.assetBundleName, out assetBundle)) {
            Log.e("AssetBundle for AssetRef not found: {0}.{1}", assetRef.assetBundleName, assetRef.assetPath);
            return;
        }

        // A component type can't be loaded on its own, so the prefab GameObject at assetPath is
        // loaded and the component is taken from it.
        if (TypeExtensions.IsComponent<T>()) {
            GameObject go = assetBundle.LoadAsset<GameObject>(assetRef.assetPath);
            if (go != null)
                assetRef.assetRef = go.GetComponent<T>();
        } else if (!string.IsNullOrEmpty(assetRef.subAsset)) {
            // Loads the main asset and its sub-assets of type T, such as the sprites sliced from
            // one texture, and keeps the first whose name matches; with no match it logs and
            // leaves assetRef unset.
            var assets = assetBundle.LoadAssetWithSubAssets<T>(assetRef.assetPath);
            foreach (T asset in assets) {
                if (asset.name == assetRef.subAsset) {
                    assetRef.assetRef = asset;
                    return;
                }
            }
            Log.e("SubAsset not found {0}.{1}.{2}", assetRef.assetBundleName, assetRef.assetPath, assetRef.subAsset);
        } else {
            assetRef.assetRef = assetBundle.LoadAsset<T>(assetRef.assetPath);
        }
    }

    /**  @brief Loads an asset asynchronously at runtime
    * @param assetRef Fills the references's asset field with the object when completes
    */
    public IEnumerator LoadAsync<T>(Balance.AssetRef<T> assetRef) where T : Object {
        if (assetBundlesInstance == null || !assetRef.IsAssetBundleRefSet)
            yield break;

        AssetBundle assetBundle;
        if (!assetBundlesInstance.assetBundles.TryGetValue(assetRef.assetBundleName, out assetBundle)) {
            Log.e("AssetBundle for AssetRef not found: {0}.{1}", assetRef.assetBundleName, assetRef.assetPath);
            yield break;
        }

        if (TypeExtensions.IsComponent<T>()) {
            AssetBundleRequest request = assetBundle.LoadAssetAsync<GameObject>(assetRef.assetPath);
            // Yielding the request suspends the coroutine until the background load finishes.
            yield return request;
            GameObject go = (GameObject)request.asset;
            if (go != null)
                assetRef.assetRef = go.GetComponent<T>();
        } else if (!string.IsNullOrEmpty(assetRef.subAsset)) {
            AssetBundleRequest request = assetBundle.LoadAssetWithSubAssetsAsync<T>(assetRef.assetPath);
            yield return request;
            foreach (Object asset in request.allAssets) {
                if (asset.name == assetRef.subAsset) {
                    assetRef.assetRef = asset;
                    yield break;
                }
            }
            Log.e("SubAsset not found {0}.{1}.{2}", assetRef.assetBundleName, assetRef.assetPath, assetRef.subAsset);
            // Unlike Load, a missing sub-asset here falls back to the first loaded asset, or to
            // the main asset when none was loaded.
            assetRef.assetRef = request.allAssets.Length > 0 ? request.allAssets[0] : request.asset;
        } else {
            AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(assetRef.assetPath);
            yield return request;
            assetRef.assetRef = request.asset;
        }
    }

    /**
     * @brief Returns true if the named asset bundle is loaded
     */
    public bool IsBundleLoaded(string assetBundleName) {
        // An unset instance or a null or empty name gives false; the name is lowercased before the
        // lookup.
        if (assetBundlesInstance == null || assetBundlesInstance.assetBundles == null)
            return false;
        if (string.IsNullOrEmpty(assetBundleName))
            return false;
        return assetBundlesInstance.assetBundles.ContainsKey(assetBundleName.ToLowerInvariant());
    }

    /**
     * @brief Validates all assets in the given collection is present in the loaded bundle
     * @return false if even one asset isn't present, or the bundle isn't loaded
     */
    public bool ValidateAssetRefs(HashSet<Balance.AssetRef> allAssetRefs) {
        if (allAssetRefs == null) {
            Log.e("AssetRefs is not set");
            return false;
        }
        if (assetBundlesInstance == null) {
            Log.e("AssetBundlesInstance is not set");
            return false;
        }
        if (assetBundlesInstance.assetBundles == null) {
            Log.e("AssetBundlesInstance.assetBundles is not set");
            return false;
        }

        // Null refs and refs with no bundle set are skipped; the first failing ref ends validation
        // with false, so later refs are not checked.
        foreach (Balance.AssetRef assetRef in allAssetRefs) {
            if (assetRef == null || !assetRef.IsAssetBundleRefSet)
                continue;

            if (!IsBundleLoaded(assetRef.assetBundleName)) {
                Log.w("Asset bundle for AssetRef not available: {0}", assetRef.assetBundleName);
                return false;
            }

            try {
                AssetBundle assetBundle;
                // IsBundleLoaded lowercased the name, but this lookup uses it as stored, so a ref
                // passes both only when its name is already lowercase.
                if (!assetBundlesInstance.assetBundles.TryGetValue(assetRef.assetBundleName, out assetBundle)) {
                    Log.w("Asset bundle not found while validating asset refs: {0}.{1}", assetRef.assetBundleName, assetRef.assetPath);
                    return false;
                }
                // Unity's null comparison also catches a bundle that was destroyed while still
                // listed in the dictionary.
                if (assetBundle == null) {
                    Log.w("Asset bundle is broken while validating asset refs: {0}.{1}", assetRef.assetBundleName, assetRef.assetPath);
                    return false;
                }
                if (!assetBundle.Contains(assetRef.assetPath)) {
                    Log.w("Asset bundle does not contains asset: {0}.{1}", assetRef.assetBundleName, assetRef.assetPath);
                    return false;
                }
            } catch (System.Exception e) {
                // Any exception from the bundle calls above counts as a failed validation instead
                // of propagating.
                Log.e("Got an exception while validating asset ref: ", e);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Exposes the singleton typed as IAssetBundleAccessor.
    /// </summary>
    public static IAssetBundleAccessor Instance {
        get { return SingletonComponent<AssetBundleAccessor>.Instance; }
    }
}
