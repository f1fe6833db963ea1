// Stand-in for Unity's downloads and asset bundles: WWW, AssetBundle, AssetBundleManifest,
// AssetBundleRequest, Caching, Hash128 (UnityEngine) and UnityWebRequest, DownloadHandler,
// DownloadHandlerAssetBundle (UnityEngine.Experimental.Networking). A request reads a file: URL
// from disk, or an http(s) URL of this machine (localhost, 127.0.0.1, [::1]) over the network; any
// other host gives an error. Requests complete at once. A bundle file is JSON (see AssetBundle).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly byte[] data;

        public WWW(string url)
        {
            this.url = url;
            try
            {
                data = Fetch(url);
            }
            catch (Exception e) when (e is IOException || e is WebException || e is UnauthorizedAccessException || e is UriFormatException || e is NotSupportedException)
            {
                error = e.Message;
                data = new byte[0];
            }
        }

        public string url { get; private set; }

        /// <summary>Null when the request succeeded, else what went wrong.</summary>
        public string error { get; private set; }

        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public byte[] bytes
        {
            get { return (byte[])data.Clone(); }
        }

        /// <summary>The bytes as UTF-8 text (a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public AssetBundle assetBundle
        {
            get { return error == null ? AssetBundle.FromBytes(data, Path.GetFileName(new Uri(url).LocalPath)) : null; }
        }

        /// <summary>A texture of the PNG or JPEG image's size (its pixels are not for scripts to
        /// read, so they are not decoded); null for other data.</summary>
        public Texture2D textureNonReadable
        {
            get
            {
                int width = 0, height = 0;
                if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                {
                    width = BigEndian(16, 4);
                    height = BigEndian(20, 4);
                }
                else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
                {
                    for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(i + 2, 2))
                    {
                        int marker = data[i + 1];
                        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        {
                            height = BigEndian(i + 5, 2);
                            width = BigEndian(i + 7, 2);
                            break;
                        }
                    }
                }
                return width > 0 && height > 0 ? new Texture2D(width, height) { name = Path.GetFileNameWithoutExtension(url) } : null;
            }
        }

        /// <summary>Downloads the URL once for a version; later calls with the same version give
        /// the cached bytes (see Caching).</summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
        {
            WWW www;
            if (!Caching.cache.TryGetValue((url, hash), out www))
            {
                www = new WWW(url);
                if (www.error == null)
                    Caching.cache[(url, hash)] = www;
            }
            return www;
        }

        /// <summary>A request holds nothing but its bytes, which the collector frees.</summary>
        public void Dispose()
        {
        }

        /// <summary>The bytes of a file: or local http(s) URL.</summary>
        internal static byte[] Fetch(string url)
        {
            var uri = new Uri(url);
            if (uri.IsFile)
                return File.ReadAllBytes(uri.LocalPath);
            if ((uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || !uri.IsLoopback)
                throw new WebException("Cannot reach " + uri.Host + ": the stand-in reaches only files and this machine");
            WebRequest request = WebRequest.Create(uri);
            request.Timeout = 30000;
            using (WebResponse response = request.GetResponse())
            using (Stream body = response.GetResponseStream())
            using (var copy = new MemoryStream())
            {
                body.CopyTo(copy);
                return copy.ToArray();
            }
        }

        private int BigEndian(int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }
    }

    /// <summary>The versions downloaded through WWW.LoadFromCacheOrDownload, kept in memory.</summary>
    public static class Caching
    {
        internal static readonly Dictionary<(string, Hash128), WWW> cache = new Dictionary<(string, Hash128), WWW>();

        public static bool ready
        {
            get { return true; }
        }

        /// <summary>Bytes held by the cache.</summary>
        public static long spaceOccupied
        {
            get { return cache.Values.Sum(w => (long)w.bytes.Length); }
        }

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            return cache.ContainsKey((url, hash));
        }
    }

    /// <summary>A 128-bit version hash, written as 32 hex digits.</summary>
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly ulong high;
        private readonly ulong low;

        private Hash128(ulong high, ulong low)
        {
            this.high = high;
            this.low = low;
        }

        public static Hash128 Parse(string hashString)
        {
            string hex = (hashString ?? "").PadRight(32, '0');
            return new Hash128(Convert.ToUInt64(hex.Substring(0, 16), 16), Convert.ToUInt64(hex.Substring(16, 16), 16));
        }

        public override string ToString()
        {
            return high.ToString("x16") + low.ToString("x16");
        }

        public bool Equals(Hash128 other)
        {
            return high == other.high && low == other.low;
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (high ^ low).GetHashCode();
        }
    }

    /// <summary>A bundle file by name. The stand-in's bundle format is JSON: an object from asset
    /// names to assets. An AssetBundleManifest is an object from bundle names to their hashes, a
    /// TextAsset a string, a ScriptableObject the JSON of its serialized fields, a GameObject a prefab (see AssetReader).</summary>
    public class AssetBundle : Object
    {
        private Dictionary<string, string> assets = new Dictionary<string, string>();

        /// <summary>A bundle from a bundle file's bytes; null for no bytes or bytes that are no bundle.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return FromBytes(binary, "");
        }

        internal static AssetBundle FromBytes(byte[] binary, string name)
        {
            if (binary == null || binary.Length == 0)
                return null;
            var bundle = new AssetBundle { name = name };
            try
            {
                using (JsonDocument document = JsonDocument.Parse(binary))
                    foreach (JsonProperty asset in document.RootElement.EnumerateObject())
                        bundle.assets[asset.Name] = asset.Value.GetRawText();
            }
            catch (JsonException)
            {
                return null;
            }
            return bundle;
        }

        public bool Contains(string name)
        {
            return assets.ContainsKey(name);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out string json))
                return null;
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement asset = document.RootElement;
                if (typeof(T) == typeof(AssetBundleManifest))
                {
                    var manifest = new AssetBundleManifest { name = name };
                    foreach (JsonProperty bundle in asset.EnumerateObject())
                        manifest.hashes[bundle.Name] = Hash128.Parse(bundle.Value.GetString());
                    return manifest as T;
                }
                if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && asset.ValueKind == JsonValueKind.String)
                    return new TextAsset(asset.GetString()) { name = name } as T;
                if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
                    return AssetReader.Read(asset, typeof(T), name) as T;
                if (typeof(T).IsAssignableFrom(typeof(GameObject)) && asset.ValueKind == JsonValueKind.Object)
                    return AssetReader.ReadPrefab(asset, name) as T;
            }
            return null;
        }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            T asset = LoadAsset<T>(name);
            return asset == null ? new T[0] : new[] { asset };
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return AssetBundleRequest.Done(LoadAsset<T>(name), new Object[0]);
        }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object
        {
            T[] all = LoadAssetWithSubAssets<T>(name);
            return AssetBundleRequest.Done(all.FirstOrDefault(), all);
        }

        /// <summary>Frees the bundle; loaded assets too when unloadAllLoadedObjects.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            DestroyImmediate(this);
        }
    }

    public class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, Hash128> hashes = new Dictionary<string, Hash128>();

        public string[] GetAllAssetBundles()
        {
            return hashes.Keys.ToArray();
        }

        /// <summary>The hash recorded for a bundle, or the empty hash for one it does not list.</summary>
        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return hashes.TryGetValue(assetBundleName, out Hash128 hash) ? hash : new Hash128();
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }

        public Object[] allAssets { get; private set; }

        internal static AssetBundleRequest Done(Object asset, Object[] allAssets)
        {
            var request = new AssetBundleRequest { asset = asset, allAssets = allAssets };
            request.Complete();
            return request;
        }
    }
}

namespace UnityEngine.Experimental.Networking
{
    public class DownloadHandler
    {
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>A request whose outcome is known on creation (see WWW).</summary>
    public class UnityWebRequest : IDisposable
    {
        public bool isDone { get; internal set; }

        public string error { get; internal set; }

        public float downloadProgress
        {
            get { return isDone ? 1f : 0f; }
        }

        public DownloadHandler downloadHandler { get; set; }

        public void Abort()
        {
            if (isDone)
                return;
            error = "Request aborted";
            isDone = true;
        }

        public void Dispose()
        {
        }
    }
}
