/*
 * Holds the loaded bundles by name together with their metadata and source labels, and builds two
 * display strings lazily, caching each after its first read.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundlesInstance {
	public Dictionary<string, AssetBundle> assetBundles;

	public AssetBundlesMetadata metadata;

	public string source;

	public Dictionary<string, string> sources;

	public string Version { get { return metadata.Version; } }

	/// <summary>
	/// Cached on first read, so later changes to source or metadata are not reflected. For source
	/// "s", forVersion "2.1" and timestamp 100 it gives "s-v2.1-100"; a null metadata throws when
	/// Version is read.
	/// </summary>
	string sourceWithVersion;
	public string SourceWithVersion { get {
		if (sourceWithVersion == null) {
			sourceWithVersion = string.Format("{0}-v{1}", source, Version);
		}
		return sourceWithVersion;
	} }

	private string description;
	public string Description { get {
		if (description == null) {
			description = string.Format("[source={0}, metadata={1}]", source, metadata);
		}
		return description;
	} }
}
