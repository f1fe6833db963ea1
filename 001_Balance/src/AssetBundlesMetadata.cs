/*
 * Describes a bundle set: the platform and app version it targets, a build timestamp, and
 * per-bundle built-in flags and sizes. The loader uses it to decide applicability and which
 * bundles ship with the app.
 */
using System;
using System.Collections.Generic;

public class AssetBundlesMetadata {
	public Platform forPlatform;

	public string forVersion;

	public long timestamp;

	public Dictionary<string, BundleInfo> bundleInfos;

	public class BundleInfo {
		public bool isBuiltIn;
		public long fileSize;
		public long uncompressedFileSize;
	}

	/// <summary>
	/// Null, empty or unknown names give false; a null bundleInfos throws.
	/// </summary>
	public bool IsAssetBundleBuiltIn(string assetBundleName) {
		if (string.IsNullOrEmpty(assetBundleName)) {
			return false;
		}

		BundleInfo bundleInfo;
		if (!bundleInfos.TryGetValue(assetBundleName, out bundleInfo)) {
			return false;
		}

		return bundleInfo.isBuiltIn;
	}

	/// <summary>
	/// A zero timestamp or a missing forVersion makes it invalid; forPlatform is not checked here.
	/// </summary>
	public bool IsValid {
		get { return !string.IsNullOrEmpty(forVersion) && timestamp != 0 && bundleInfos != null; }
	}

	/// <summary>
	/// forVersion "1.4" with timestamp 12345 gives "1.4-12345".
	/// </summary>
	public string Version {
		get {
			return string.Format("{0}-{1}", forVersion, timestamp);
		}
	}

	public override string ToString() {
		return string.Format("[forPlatform={0}, forVersion={1}, timestamp={2} ({3})]",
			this.forPlatform, this.forVersion, this.timestamp, this.timestamp.ToDateTimeFromUnixTimestamp());
	}
}
