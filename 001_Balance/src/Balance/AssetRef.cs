/*
 * Describes a reference from balance data to a Unity asset. The asset is either held directly as a
 * loaded object or located by bundle name, path and optional sub-asset, and it is requested from
 * AssetBundleAccessor when needed. The abstract base sets the identity rules used when refs are
 * collected into sets. AssetRef<T> adds typed access: reading asset, converting to T or stepping
 * through LoadAssetAsync asks the accessor for the object when it is missing. The balance
 * converters fill the bundle fields, and BalanceAccessor later drops the loaded objects to release
 * them.
 */
using System.Collections;
using FullSerializer;
using UnityEngine;

namespace Balance
{
    [System.Serializable]
    [fsObject(DoNotEmitAot = true)]
    public abstract class AssetRef
    {
        /// <summary>
        /// Skipped by reflection-based serialization; the balance converters read and write these
        /// three fields by name instead.
        /// </summary>
        [System.NonSerialized]
        public string assetBundleName = string.Empty;
        [System.NonSerialized]
        public string assetPath = string.Empty;
        [System.NonSerialized]
        public string subAsset = string.Empty;

        /// <summary>
        /// Only bundle name and path are required; subAsset may stay empty.
        /// </summary>
        public bool IsAssetBundleRefSet
        {
            get
            {
                return !string.IsNullOrEmpty(assetBundleName) &&
                       !string.IsNullOrEmpty(assetPath);
            }
        }

        public Object assetRef;
        /// <summary>
        /// When true, BalanceAccessor.ClearAllAssetBundlesAssetRefs keeps the loaded object.
        /// </summary>
        [System.NonSerialized]
        public bool DoNotUnload;

        public override bool Equals(object that)
        {
            var rAssetRef = that as AssetRef;
            if (rAssetRef == null)
            {
                return false;
            }

            if (ReferenceEquals(this, rAssetRef))
            {
                return true;
            }

            // The receiver's state picks the rule. With its bundle fields set, two refs are equal
            // when the bundle, path and sub-asset strings all match; otherwise only when the other
            // ref's bundle fields are unset too and both hold the same object instance, so two
            // empty refs are equal.
            if (IsAssetBundleRefSet)
            {
                return assetBundleName == rAssetRef.assetBundleName
                    && assetPath == rAssetRef.assetPath
                    && subAsset == rAssetRef.subAsset;
            }
            else
            {
                return !rAssetRef.IsAssetBundleRefSet
                    && ReferenceEquals(assetRef, rAssetRef.assetRef);
            }
        }

        public override int GetHashCode()
        {
            // Mirrors Equals so that grouping in the HashSet from
            // BalanceAssetRefDeserializer.GetAllAssetRefs works. The hash starts at 0, so the
            // first step yields just the bundle name's hash; each further string is mixed in by
            // multiplying by 397 and XORing.
            if (IsAssetBundleRefSet)
            {
                int hash = 0;
                hash = hash * 397 ^ assetBundleName.GetHashCode();
                hash = hash * 397 ^ assetPath.GetHashCode();
                hash = hash * 397 ^ subAsset.GetHashCode();
                return hash;
            }

            return assetRef == null ? 0 : assetRef.GetHashCode();
        }

        public abstract System.Type AssetType { get; }
        public abstract void LoadAsset();
        public abstract IEnumerator LoadAssetAsync();
    }

    [fsObject(DoNotEmitAot = true)]
    public class AssetRef<T> : AssetRef where T : Object
    {
        public AssetRef()
        {
        }

        /// <summary>
        /// Copies only the loaded object, not the bundle name, path or sub-asset.
        /// </summary>
        public AssetRef(AssetRef assetRef)
        {
            this.assetRef = assetRef.assetRef;
        }

        public static readonly AssetRef<T> Empty = new AssetRef<T>();

        public T asset
        {
            get
            {
                // Every read may trigger a synchronous load; a loaded object of another type comes
                // back as null through the as cast.
                LoadAsset();
                return assetRef as T;
            }
        }

        public bool IsAvailable
        {
            get
            {
                // Uses Unity's object truth test, so a destroyed object counts as missing.
                return assetRef || AssetBundleAccessor.Instance.IsBundleLoaded(assetBundleName);
            }
        }

        public override System.Type AssetType
        {
            get
            {
                return typeof(T);
            }
        }

        public AssetRef(T assetRef)
        {
            this.assetRef = assetRef;
        }

        public override void LoadAsset()
        {
            // A null or destroyed object triggers the accessor call; an existing object skips it.
            if (!assetRef)
            {
                AssetBundleAccessor.Instance.Load(this);
            }
        }

        public override IEnumerator LoadAssetAsync()
        {
            if (!assetRef)
            {
                var w = AssetBundleAccessor.Instance.LoadAsync(this);

                // Forwards each step of the accessor's enumerator so the calling coroutine waits
                // until loading ends; nothing is yielded when the object is already there.
                while (w.MoveNext())
                {
                    yield return w.Current;
                }
            }
        }

        public static implicit operator T(AssetRef<T> assetRef)
        {
            if (assetRef == null)
            {
                return null;
            }

            return assetRef.asset;
        }

        public static implicit operator AssetRef<T>(T assetRef)
        {
            return new AssetRef<T>(assetRef);
        }

        public static implicit operator bool(AssetRef<T> exists)
        {
            // Only a present object counts; a bundle ref that is not yet loaded converts to false.
            return exists != null && exists.assetRef;
        }
    }
}
