/*
 * The loading half of AssetBundleLoader. LoadAssetBundles loads every bundle the current
 * description lists (the external one when loaded, else the built-in one): bundles it marks
 * built-in come from streaming assets, the others through the cache from the update server. It
 * tracks each bundle in loadProgress and publishes the result as AssetBundlesInstance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class AssetBundleLoader {

/// <summary>
/// A bundle that fails, or makes no progress for RequestTimeout seconds, drops the bundles loaded
/// so far and shows the retry box; isAssetBundlesLoaded stays false, so UpdateAndLoadAssetBundles
/// tries again.
/// </summary>
IEnumerator LoadAssetBundles() {
	IsUpdateAndLoadInProgress = true;
	var toLoad = GetAssetBundlesToLoad();
	foreach (var bundle in toLoad) {
		var isLocal = bundle.isBuiltIn || bundle.IsCached;
		loadProgress[bundle.name] = new ItemProgress { size = isLocal ? bundle.uncompressedSize : bundle.size, isLocal = isLocal };
	}

	var external = externalDescription != null;
	var downloadedSource = external ? string.Format(kDownloadedSource, f2pContentInfoLoader.CurrentContentInfo.version) : null;
	var assetBundles = new Dictionary<string, AssetBundle>();
	var sources = new Dictionary<string, string>();
	foreach (var bundle in toLoad) {
		Log.i("Loading asset bundle {0} from {1}", bundle.name, bundle.url);
		AssetBundle assetBundle = null;
		var error = "no file for the bundle";
		if (bundle.url != null) {
			using (var request = new AssetBundleLoadWrapper(bundle.isBuiltIn, bundle.url, bundle.hash)) {
				var progress = loadProgress[bundle.name];
				var lastChange = Time.realtimeSinceStartup;
				while (!request.isDone && Time.realtimeSinceStartup - lastChange < RequestTimeout) {
					if (request.progress != progress.progress) {
						progress.progress = request.progress;
						lastChange = Time.realtimeSinceStartup;
					}
					yield return null;
				}

				if (!request.isDone) {
					error = "timeout";
					if (request.IsAbortSupported) {
						request.Abort();
					}
				} else {
					error = request.error;
					assetBundle = string.IsNullOrEmpty(error) ? request.assetBundle : null;
					progress.progress = 1;
				}
			}
		}

		if (assetBundle == null) {
			Log.e("Asset bundle {0} load failed: {1}", bundle.name, error);
			Statistics.System.AssetBundlesLoadError("Asset bundle " + bundle.name + " load failed: " + error, 0);
			foreach (var loaded in assetBundles.Values) {
				loaded.Unload(true);
			}
			loadProgress.Clear();
			IsUpdateAndLoadInProgress = false;
			yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_update_required_check_internet"),
				LC.T("retry2_button"), false));
			yield break;
		}

		assetBundles[bundle.name] = assetBundle;
		sources[bundle.name] = bundle.isBuiltIn ? kBuiltInSource : downloadedSource;
	}

	AssetBundlesInstance = new AssetBundlesInstance {
		assetBundles = assetBundles,
		metadata = (external ? externalDescription : builtInDescription).metadata,
		source = external ? downloadedSource : kBuiltInSource,
		sources = sources,
	};
	isAssetBundlesLoaded = true;
	IsUpdateAndLoadInProgress = false;
	Log.i("Asset bundles loaded: {0}", AssetBundlesInstance.Description);
}

/// <summary>
/// A bundle not marked built-in is fetched from the file the current content info lists under its
/// name; with no such file its url is null.
/// </summary>
List<AssetBundleToLoad> GetAssetBundlesToLoad() {
	var description = externalDescription ?? builtInDescription;
	var result = new List<AssetBundleToLoad>();
	foreach (var name in description.manifest.GetAllAssetBundles()) {
		AssetBundlesMetadata.BundleInfo info;
		description.metadata.bundleInfos.TryGetValue(name, out info);
		var isBuiltIn = description.metadata.IsAssetBundleBuiltIn(name);
		var file = isBuiltIn ? null : f2pContentInfoLoader.CurrentContentInfo.GetFirstFileFromItem(name);
		result.Add(new AssetBundleToLoad {
			name = name,
			url = isBuiltIn ? GetBuiltInAssetBundlesUrl() + "/" + name : (file != null ? file.url : null),
			hash = description.manifest.GetAssetBundleHash(name),
			size = info != null ? info.fileSize : 0,
			uncompressedSize = info != null ? info.uncompressedFileSize : 0,
			isBuiltIn = isBuiltIn,
		});
	}
	return result;
}
}
