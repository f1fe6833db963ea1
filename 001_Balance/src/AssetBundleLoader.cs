/*
 * Loads and refreshes asset bundle descriptions as Unity coroutines. A built-in manifest and
 * Metadata.json are read from StreamingAssets. An optional external pair is fetched from URLs
 * supplied by an F2PContentInfoLoader, checked, saved under the private data path and read back
 * from there on later runs. UpdateAndLoadAssetBundles drives the sequence: it waits for the cache,
 * loops until the built-in description loads, then repeats the content check and LoadAssetBundles
 * until isAssetBundlesLoaded is set. These steps share builtInDescription, externalDescription,
 * isAssetBundlesLoaded and loadProgress, and AwakeSingleton must run first because it creates the
 * content loader and loadProgress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using FullSerializer;
using NanoXML;
using UnityEngine;
using UnityEngine.Experimental.Networking;
using UnityEngine.UI;

public partial class AssetBundleLoader : SingletonComponent<AssetBundleLoader> {
#region Constants

private const float RequestTimeout = 30f;

/// <summary>
/// 50 * kOneMB is 52,428,800 bytes; constant expressions may refer to constants declared later, so
/// kOneMB coming after this line is fine.
/// </summary>
private const long kReservedSpace = 50 * kOneMB;

/// <summary>
/// 1,048,576 bytes; dividing Caching.spaceOccupied by it in the logs uses integer division, so
/// 3,500,000 bytes is reported as 3 MB.
/// </summary>
private const long kOneMB = 1024 * 1024;

private const string kBuiltInSource = "bi";

/// <summary>
/// Composite format string with one {0} placeholder, so it must go through string.Format before
/// use.
/// </summary>
private const string kDownloadedSource = "d-xmlv{0}";

#endregion



#region Helpers

/// <summary>
/// Nested logger type bound to the Application log configuration; the Log.i, Log.w and Log.e calls
/// in this class go through it.
/// </summary>
private class Log : LogModule<LogModuleConfigs.Application> { }

#endregion



#region AssetBundlesDescription

/// <summary>
/// Pairs a manifest with its metadata; every loading path assigns a description to a field or
/// returns it only after both parts have loaded.
/// </summary>
private class AssetBundlesDescription {
	public AssetBundleManifest manifest;
	public AssetBundlesMetadata metadata;
}

#endregion



#region AssetBundleToLoad

/// <summary>
/// Per-bundle data: where to fetch it, its expected hash and its byte sizes.
/// </summary>
private struct AssetBundleToLoad {
	public string name;
	public string url;
	public Hash128 hash;
	public long size;
	public long uncompressedSize;
	public bool isBuiltIn;

	/// <summary>
	/// The cache is keyed on url and hash together, so the same url with a different hash reports
	/// false.
	/// </summary>
	public bool IsCached {
		get { return Caching.IsVersionCached(url, hash); }
	}
}

#endregion



#region AssetBundleLoadWrapper

/// <summary>
/// Puts WWW and UnityWebRequest behind one interface; every member tries www first and falls back
/// to webRequest. The constructor always creates a WWW through LoadFromCacheOrDownload and sets
/// webRequest to null, so IsAbortSupported is false for instances built here.
/// </summary>
private class AssetBundleLoadWrapper : IDisposable {
	public AssetBundleLoadWrapper(bool builtIn, string url, Hash128 hash) {
		www = WWW.LoadFromCacheOrDownload(url, hash);
		webRequest = null;
	}

	public bool IsAbortSupported {
		get { return webRequest != null; }
	}

	/// <summary>
	/// Throws when backed by WWW, so callers must check IsAbortSupported first.
	/// </summary>
	public void Abort() {
		if (www != null) {
			throw new Exception("Can't abort WWW");
		}
		webRequest.Abort();
	}

	public void Dispose() {
		if (www != null) {
			www.Dispose();
		} else {
			webRequest.Dispose();
		}
	}

	public bool isDone {
		get {
			if (www != null) {
				return www.IsDone();
			}
			return webRequest.isDone;
		}
	}

	public float progress {
		get {
			if (www != null) {
				return www.progress;
			}
			return webRequest.downloadProgress;
		}
	}

	public string error {
		get {
			if (www != null) {
				return www.error;
			}
			return webRequest.error;
		}
	}

	public AssetBundle assetBundle {
		get {
			if (www != null) {
				return www.assetBundle;
			}
			// The cast assumes the request was created with a DownloadHandlerAssetBundle.
			return ((DownloadHandlerAssetBundle) webRequest.downloadHandler).assetBundle;
		}
	}

	private WWW www;
	private UnityWebRequest webRequest;
}

#endregion


/// <summary>
/// Created in AwakeSingleton; supplies the current and newly checked content info that decides
/// which external files are used.
/// </summary>
F2PContentInfoLoader f2pContentInfoLoader;

/// <summary>
/// Stays null until LoadBuiltInDescription fully succeeds, and UpdateAndLoadAssetBundles blocks
/// until then.
/// </summary>
AssetBundlesDescription builtInDescription;

/// <summary>
/// Null means no usable external content; ClearDownloadedContent resets it so the next update pass
/// reads it from disk again.
/// </summary>
AssetBundlesDescription externalDescription;

/// <summary>
/// Cleared by UnloadAssetBundles; the main loop in UpdateAndLoadAssetBundles exits only once it is
/// true.
/// </summary>
bool isAssetBundlesLoaded;

public AssetBundlesInstance AssetBundlesInstance { get; private set; }

/// <summary>
/// Records the update server URL in the reporter's extra info, then creates the content loader on
/// this GameObject with the app identifier plus "_bundles", the app version and "en".
/// </summary>
protected override void AwakeSingleton() {
	SingletonComponent<ReporterUI>.Instance.AdditionalInfo["UpdateServerUrl"] = RuntimeSettings.Instance.UpdateServerUrl;

	f2pContentInfoLoader = gameObject.AddComponent<F2PContentInfoLoader>();
	f2pContentInfoLoader.Initialize(RuntimeSettings.Instance.UpdateServerUrl, GameApplication.AppIdentifier + "_bundles", GameApplication.Version, "en");

	loadProgress = new Dictionary<string, ItemProgress>();
}

/// <summary>
/// Cares about AssetBundles updating in application lifetime.
/// Cares about loading AssetBundles strictly once.
/// </summary>
public IEnumerator UpdateAndLoadAssetBundles() {
	// Used for the finish statistic; the elapsed seconds are cast to long, so 12.7 s is reported
	// as 12.
	var startTime = Time.realtimeSinceStartup;

	Statistics.System.AssetBundlesLoadStart();

	Log.i("Waiting for caching to be ready.");
	// Caching.spaceOccupied and the cache lookups are only meaningful once Caching.ready is true.
	while (!Caching.ready) {
		yield return null;
	}
	Log.i("Caching is ready. Space used: {0} MB", Caching.spaceOccupied / kOneMB);

	// On failure LoadBuiltInDescription shows its message box and leaves builtInDescription null,
	// so this loop shows the box again on every retry.
	while (builtInDescription == null) {
		yield return StartCoroutine(LoadBuiltInDescription());
	}

	while (true) {
		// Iterator methods can't take ref or out parameters, so the reload flag comes back through
		// a Ref<bool> object.
		var shouldReloadAssetBundles = new Ref<bool>();
		yield return StartCoroutine(UpdateOrLoadExternalDescription(shouldReloadAssetBundles));
		// When external bundles are needed but no external description exists, the player is asked
		// to retry; the loader's current content info is dropped and the whole check repeats.
		if (!IsRequiredManifestsAvailable()) {
			Statistics.System.AssetBundlesLoadError("Internet Required", 0);
			yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_update_required_check_internet"),
				LC.T("retry2_button"), false));
			f2pContentInfoLoader.ClearCurrentContentInfo();
			continue;
		}

		// Reloads when nothing is loaded yet or when a new external description was just accepted;
		// the old bundles are unloaded and progress is reset first.
		if (!isAssetBundlesLoaded || shouldReloadAssetBundles) {
			UnloadAssetBundles();
			yield return StartCoroutine(LoadAssetBundles());
		}

		// If loading did not succeed, waits one frame and repeats the content check and load.
		if (isAssetBundlesLoaded) {
			break;
		}

		yield return null;
	}

	Log.i("Loading complete. Caching space used: {0} MB", Caching.spaceOccupied / kOneMB);

	Statistics.System.AssetBundlesLoadFinish((long) (Time.realtimeSinceStartup - startTime));
}

/// <summary>
/// Removes the saved external files and, through the delete helper, the loader's current content
/// info; bundles that are already loaded stay loaded.
/// </summary>
public void ClearDownloadedContent() {
	Log.i("Clearing asset bundles downloaded content");

	DeleteExternalAssetBundleManifestAndMetadata();

	// Force load external AssetBundles description on next UpdateAndLoadAssetBundles.
	externalDescription = null;
}

IEnumerator LoadBuiltInDescription() {
	Log.i("Loading built in asset bundles description");

	var description = new AssetBundlesDescription();

	// AssetBundleManifest
	var assetBundleManifestRequest = new WWW(GetBuiltInAssetBundlesUrl() + "/AssetBundleManifest");
	yield return StartCoroutine(assetBundleManifestRequest.Wait());
	if (!string.IsNullOrEmpty(assetBundleManifestRequest.error)) {
		Log.e("Built in asset bundle manifest load error: " + assetBundleManifestRequest.error);
		Statistics.System.AssetBundlesLoadError("Built in asset bundle manifest load error: " + assetBundleManifestRequest.error, 0);
		assetBundleManifestRequest.Dispose();
		yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_corrupted_reinstall_required"), LC.T("ok")));
		yield break;
	}
	// The bundle is taken from the request before Dispose releases the request.
	var manifestBundle = assetBundleManifestRequest.assetBundle;
	assetBundleManifestRequest.Dispose();
	if (manifestBundle == null) {
		Log.e("Built in asset bundle manifest bundle load failed");
		Statistics.System.AssetBundlesLoadError("Built in asset bundle manifest bundle load failed", 0);
		yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_corrupted_reinstall_required"), LC.T("ok")));
		yield break;
	}
	// Unload(false) frees the bundle but keeps the manifest object already loaded from it.
	description.manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
	manifestBundle.Unload(false);
	if (description.manifest == null) {
		Log.e("Built in manifest asset load failed");
		Statistics.System.AssetBundlesLoadError("Built in manifest asset load failed", 0);
		yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_corrupted_reinstall_required"), LC.T("ok")));
		yield break;
	}
	Log.i("Built in asset bundle manifest loaded");

	// Metadata.json
	Log.i("Loading built in asset bundles list");
	var metadataRequest = new WWW(GetBuiltInAssetBundlesUrl() + "/Metadata.json");
	yield return StartCoroutine(metadataRequest.Wait());
	if (!string.IsNullOrEmpty(metadataRequest.error)) {
		Log.e("Built in asset bundles metadata load error: " + metadataRequest.error);
		Statistics.System.AssetBundlesLoadError("Built in asset bundles metadata load error: " + metadataRequest.error, 0);
		metadataRequest.Dispose();
		yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_corrupted_reinstall_required"), LC.T("ok")));
		yield break;
	}
	var result = fsJsonSerializer.TryDeserialize(metadataRequest.text, out description.metadata);
	metadataRequest.Dispose();
	// Warnings count as failure, so partially matching JSON is rejected too.
	if (result.Failed || result.HasWarnings) {
		Log.e("Failed to deserialize built in asset bundles metadata");
		Statistics.System.AssetBundlesLoadError("Failed to deserialize built in asset bundles metadata", 0);
		yield return StartCoroutine(LoadingManager.ShowLoadingErrorMessageBox(LC.T("loading_screen_resources_corrupted_reinstall_required"), LC.T("ok")));
		yield break;
	}

	builtInDescription = description;

	Log.i("Built in asset bundles description loaded");
}

/// <summary>
/// Returns true if every bundle named in the built-in manifest is marked built-in, or if an
/// external description is present. A bundle missing from bundleInfos counts as not built-in: with
/// bundles "a" and "b" and only "a" marked, external content is required and the result is false
/// while externalDescription is null.
/// </summary>
bool IsRequiredManifestsAvailable() {
	var isExternalRequired = false;
	var assetBundles = builtInDescription.manifest.GetAllAssetBundles();
	foreach (var assetBundle in assetBundles) {
		if (!builtInDescription.metadata.IsAssetBundleBuiltIn(assetBundle)) {
			isExternalRequired = true;
			break;
		}
	}

	if (!isExternalRequired) {
		return true;
	}

	if (externalDescription != null) {
		return true;
	}
	return false;
}

/// <summary>
/// Fills externalDescription from disk when it is empty, then asks the content loader for new
/// content. Any failure after that ends the coroutine without touching externalDescription, so the
/// previous description stays in use. The reload flag is set only when the new pair is applicable
/// and saved.
/// </summary>
IEnumerator UpdateOrLoadExternalDescription(Ref<bool> shouldReloadAssetBundles) {
	if (externalDescription == null) {
		Log.i("Trying to load saved external asset bundles description");
		externalDescription = LoadSavedExternalAssetBundlesDescription();
		Log.i("External asset bundles description " + (externalDescription == null ? "not loaded" : "loaded"));
	}

	f2pContentInfoLoader.CheckForNewContentInfo(true);
	yield return StartCoroutine(f2pContentInfoLoader.WaitForCheckForNewContentInfo);

	if (!f2pContentInfoLoader.IsNewContentInfoAvailable) {
		yield break;
	}
	var contentInfo = f2pContentInfoLoader.NewContentInfo;

	var clientMinVersion = contentInfo.minClient;
	// Exact string comparison, so any difference from the running version rejects the content.
	if (clientMinVersion != GameApplication.Version.ToString()) {
		Log.e("External asset bundles content client min version not applicable to current application version. Content short version: {0}. Application short version: {1}", clientMinVersion, GameApplication.Version);
		yield break;
	}

	var description = new AssetBundlesDescription();

	// AssetBundleManifest
	var assetBundleManifestItemFile = contentInfo.GetFirstFileFromItem("AssetBundleManifest");
	if (assetBundleManifestItemFile == null) {
		Log.e("Item 'AssetBundleManifest' empty or not found");
		yield break;
	}
	var assetBundleManifestRequest = new WWW(assetBundleManifestItemFile.url);
	yield return StartCoroutine(assetBundleManifestRequest.Wait());
	if (!string.IsNullOrEmpty(assetBundleManifestRequest.error)) {
		Log.w("External assetBundleManifestRequest failed: {0}", assetBundleManifestRequest.error);
		assetBundleManifestRequest.Dispose();
		yield break;
	}
	// new List<byte> copies the downloaded bytes, so they stay available for saving after the
	// request is disposed.
	var manifestBytes = new List<byte>(assetBundleManifestRequest.bytes);
	var manifestBundle = assetBundleManifestRequest.assetBundle;
	assetBundleManifestRequest.Dispose();
	if (manifestBundle == null) {
		Log.e("External get WWW.assetBundle failed");
		yield break;
	}
	description.manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
	manifestBundle.Unload(false);
	if (description.manifest == null) {
		Log.e("External LoadAsset<AssetBundleManifest> failed");
		yield break;
	}

	// Metadata.json
	var metadataItemFile = contentInfo.GetFirstFileFromItem("Metadata");
	if (metadataItemFile == null) {
		Log.e("Item 'Metadata' empty or not found");
		yield break;
	}
	var metadataRequest = new WWW(metadataItemFile.url);
	yield return StartCoroutine(metadataRequest.Wait());
	if (!string.IsNullOrEmpty(metadataRequest.error)) {
		Log.w("External metadataRequest failed: {0}", metadataRequest.error);
		metadataRequest.Dispose();
		yield break;
	}
	var metadataJson = metadataRequest.text;
	metadataRequest.Dispose();
	var result = fsJsonSerializer.TryDeserialize(metadataJson, out description.metadata);
	if (result.Failed || result.HasWarnings) {
		Log.e("Failed to deserialize external metadata");
		yield break;
	}

	// Only applicable content is saved and adopted; the reload flag tells the main loop to unload
	// the current bundles and load again.
	var assetBundlesApplicable = IsAssetBundlesApplicable(description.metadata, contentInfo.userData);
	if (assetBundlesApplicable) {
		SaveExternalAssetBundleManifestAndMetadata(manifestBytes.ToArray(), description.metadata);
		externalDescription = description;
		shouldReloadAssetBundles.value = true;
	}

	// Reached only when both files downloaded and parsed; the loader is told whether the content
	// was accepted.
	f2pContentInfoLoader.ApplyNewContentInfo(contentInfo, assetBundlesApplicable);
}

/// <summary>
/// Checks validity, platform, exact version and timestamp, in that order. contentUserData must not
/// be null because Contains is called on it. The timestamp rule uses a strict less-than: with a
/// current external timestamp of 1000, 999 is rejected and 1000 passes. When called from
/// LoadSavedExternalAssetBundlesDescription, externalDescription is still null, so the timestamp
/// check is skipped there.
/// </summary>
bool IsAssetBundlesApplicable(AssetBundlesMetadata assetBundlesMetadata, string contentUserData) {
	if (assetBundlesMetadata == null || !assetBundlesMetadata.IsValid) {
		Log.e("Asset bundles metadata null or invalid.");
		return false;
	}

	if (assetBundlesMetadata.forPlatform != RuntimeSettings.Instance.Platform) {
		Log.w("Can't use asset bundles - platform mismatch. App platform: {0}. Asset bundles for platform: {1}",
			GameApplication.Platform, assetBundlesMetadata.forPlatform);
		return false;
	}

	if (assetBundlesMetadata.forVersion != GameApplication.Version) {
		Log.w("Can't use asset bundles - app version mismatch. App version: {0}. Asset bundles for version: {1}",
			GameApplication.Version, assetBundlesMetadata.forVersion);
		return false;
	}

	var ignoreTimestamp = contentUserData.Contains("ignore_timestamp");
	if (ignoreTimestamp) {
		Log.i("Ignoring asset bundles timestamp check");
	} else {
		if (externalDescription != null) {
			if (assetBundlesMetadata.timestamp < externalDescription.metadata.timestamp) {
				Log.w("Can't use asset bundles - timestamp restriction. External asset bundles timestamp: {0}. New external asset bundles timestamp: {1}",
					externalDescription.metadata.timestamp, assetBundlesMetadata.timestamp);
				return false;
			}
		}
	}

	return true;
}

string GetBuiltInAssetBundlesUrl() {
	return "file://" + Application.streamingAssetsPath + "/AssetBundles";
}

/// <summary>
/// Resets progress and the loaded flag, then calls Unload(true) on each bundle, which also destroys
/// objects loaded from it. The dictionary is emptied but the AssetBundlesInstance object itself is
/// kept.
/// </summary>
void UnloadAssetBundles() {
	Log.i("Unloading asset bundles");

	loadProgress.Clear();

	isAssetBundlesLoaded = false;

	if (AssetBundlesInstance != null && AssetBundlesInstance.assetBundles != null) {
		foreach (var assetBundle in AssetBundlesInstance.assetBundles) {
			if (assetBundle.Value != null) {
				assetBundle.Value.Unload(true);
			}
		}
		AssetBundlesInstance.assetBundles.Clear();
	}

	Log.i("Unloading asset bundles complete");
}

/// <summary>
/// Returns null when no manifest file exists. Every other failure deletes both saved files and the
/// loader's current content info, so a bad or stale pair is not retried. The saved pair is only
/// trusted while current content info exists and its minClient matches the app version.
/// </summary>
AssetBundlesDescription LoadSavedExternalAssetBundlesDescription() {
	var manifestPath = GetExternalAssetBundleManifestPath();
	if (!File.Exists(manifestPath)) {
		return null;
	}

	if (!f2pContentInfoLoader.IsCurrentContentInfoAvailable) {
		Log.w("Current content info not available, deleting saved external asset bundles description.");
		DeleteExternalAssetBundleManifestAndMetadata();
		return null;
	}

	var currentContentInfo = f2pContentInfoLoader.CurrentContentInfo;

	var clientMinVersion = currentContentInfo.minClient;
	if (clientMinVersion != GameApplication.Version.ToString()) {
		Log.w("Current content client min version not applicable, deleting saved external asset bundles description.");
		DeleteExternalAssetBundleManifestAndMetadata();
		return null;
	}

	var manifestBundle = AssetBundle.LoadFromMemory(File.ReadAllBytes(manifestPath));
	if (manifestBundle == null) {
		Log.w("Failed to load saved external asset bundle manifest, deleting saved external asset bundles description.");
		DeleteExternalAssetBundleManifestAndMetadata();
		return null;
	}

	var description = new AssetBundlesDescription();
	description.manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
	manifestBundle.Unload(false);
	if (description.manifest == null) {
		Log.w("Failed to load saved external asset bundle manifest asset, deleting saved external asset bundles description.");
		DeleteExternalAssetBundleManifestAndMetadata();
		return null;
	}

	var result = fsJsonSerializer.TryDeserialize(new FileInfo(GetExternalAssetBundlesMetadataPath()), out description.metadata);
	if (result.Failed || result.HasWarnings) {
		Log.w("Failed to deserialize saved external asset bundle metadata, deleting saved external asset bundles description.");
		DeleteExternalAssetBundleManifestAndMetadata();
		return null;
	}

	if (!IsAssetBundlesApplicable(description.metadata, currentContentInfo.userData)) {
		Log.w("Saved external asset bundles description is not applicable, deleting saved external asset bundles description.");
		DeleteExternalAssetBundleManifestAndMetadata();
		return null;
	}

	return description;
}

/// <summary>
/// Both files go into privateDataPath/AssetBundles. A failure in either step deletes both files and
/// clears the current content info. The metadata step still runs after a manifest failure, and
/// LoadSavedExternalAssetBundlesDescription then returns null because it checks the manifest file
/// first.
/// </summary>
void SaveExternalAssetBundleManifestAndMetadata(byte[] manifestBytes, AssetBundlesMetadata metadata) {
	var manifestPath = GetExternalAssetBundleManifestPath();
	var manifestDirectoryPath = Path.GetDirectoryName(manifestPath);
	try {
		Directory.CreateDirectory(manifestDirectoryPath);
		File.WriteAllBytes(manifestPath, manifestBytes);
	} catch (Exception exception) {
		Log.e("Failed to save downloaded asset bundle manifest to: {0}, exception: {1}", manifestPath, exception);
		DeleteExternalAssetBundleManifestAndMetadata();
	}

	var metadataPath = GetExternalAssetBundlesMetadataPath();
	var metadataDirectoryPath = Path.GetDirectoryName(metadataPath);
	try {
		Directory.CreateDirectory(metadataDirectoryPath);
		fsJsonSerializer.TrySerialize(metadata, new FileInfo(metadataPath), false).AssertSuccessWithoutWarnings();
	} catch (Exception exception) {
		Log.e("Failed to save downloaded asset bundle metadata to: {0}, exception: {1}", metadataPath, exception);
		DeleteExternalAssetBundleManifestAndMetadata();
	}
}

/// <summary>
/// Each file is deleted in its own try block, so a failure on one still lets the other be removed;
/// the current content info is cleared in every case.
/// </summary>
void DeleteExternalAssetBundleManifestAndMetadata() {
	var manifestPath = GetExternalAssetBundleManifestPath();
	try {
		if (File.Exists(manifestPath)) {
			File.Delete(manifestPath);
		}
	} catch (Exception exception) {
		Log.e("Failed to delete downloaded asset bundle manifest from: {0}, exception: {1}", manifestPath, exception);
	}

	var metadataPath = GetExternalAssetBundlesMetadataPath();
	try {
		if (File.Exists(metadataPath)) {
			File.Delete(metadataPath);
		}
	} catch (Exception exception) {
		Log.e("Failed to delete downloaded asset bundle metadata from: {0}, exception: {1}", metadataPath, exception);
	}

	f2pContentInfoLoader.ClearCurrentContentInfo();
}

/// <summary>
/// Shares its directory with the metadata file.
/// </summary>
string GetExternalAssetBundleManifestPath() {
	return Paths.privateDataPath + "/AssetBundles/AssetBundleManifest";
}

string GetExternalAssetBundlesMetadataPath() {
	return Paths.privateDataPath + "/AssetBundles/Metadata.json";
}

#region LoadProgress

/// <summary>
/// Byte totals split into local loading and downloading. Each ratio returns 0 when available is
/// false and 1 when its total is zero. For example, local 50 of 100 and download 0 of 200 give
/// localLoadProgress 0.5, downloadProgress 0 and progress 50/300 ≈ 0.167.
/// </summary>
public struct LoadProgress {
	public long localLoadedSize;
	public long overallLocalSize;
	public long downloadedSize;
	public long overallDownloadSize;
	public bool available;

	public float localLoadProgress {
		get { return available ? (overallLocalSize == 0 ? 1 : ((float) localLoadedSize / overallLocalSize)) : 0; }
	}

	/// <summary>
	/// Ignores available, so a default struct with all sizes zero gives false.
	/// </summary>
	public bool isDownloadInProgress {
		get { return ((localLoadedSize == overallLocalSize) && (downloadedSize != overallDownloadSize)); }
	}

	public float downloadProgress {
		get { return available ? (overallDownloadSize == 0 ? 1 : ((float) downloadedSize / overallDownloadSize)) : 0; }
	}

	public float progress {
		get {
			var loadedSize = localLoadedSize + downloadedSize;
			var overallSize = overallLocalSize + overallDownloadSize;

			return available ? (overallSize == 0 ? 1 : ((float) loadedSize / overallSize)) : 0;
		}
	}
}

/// <summary>
/// Sums loadProgress on every read. An item at exactly 1 counts its full size, avoiding float
/// rounding; otherwise size * progress is truncated, so 1000 bytes at 0.3333 counts 333.
/// </summary>
public LoadProgress Progress {
	get {
		var progress = new LoadProgress();
		foreach (var item in loadProgress) {
			if (item.Value.isLocal) {
				progress.overallLocalSize += item.Value.size;
				progress.localLoadedSize += item.Value.progress != 1 ? (long) (item.Value.size * item.Value.progress) : item.Value.size;
			} else {
				progress.overallDownloadSize += item.Value.size;
				progress.downloadedSize += item.Value.progress != 1 ? (long) (item.Value.size * item.Value.progress) : item.Value.size;
			}
		}
		// False after UnloadAssetBundles empties the dictionary, which makes every ratio read 0.
		progress.available = loadProgress.Count > 0;
		return progress;
	}
}
#endregion

/// <summary>
/// One tracked bundle: its byte size, a progress fraction, and whether it is counted as local or
/// downloaded.
/// </summary>
class ItemProgress {
	public long size;
	public float progress;
	public bool isLocal;
}

/// <summary>
/// Created in AwakeSingleton and cleared by UnloadAssetBundles; it is the only input to Progress.
/// </summary>
Dictionary<string, ItemProgress> loadProgress;

public bool IsUpdateAndLoadInProgress { get; private set; }
} // class AssetBundleLoader
