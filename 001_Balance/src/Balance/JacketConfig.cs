/*
 * Maps each Outerwear value to four textures held in a serialized list, and answers lookups for
 * one texture kind at a time. Every getter runs the same linear search and returns null when no
 * entry matches.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using FullInspector;

using UniLinq;

using IEnumerable = System.Collections.IEnumerable;

namespace Balance {
    public class JacketConfig : BalanceObject<JacketConfig>  {
        [SerializeField]
        List<JacketItem> jackets ;

        [Serializable]
        public class JacketItem {
            public Outerwear Jacket { get; private set; }

            public AssetRef<Texture> JacketTex { get; private set; }

            public AssetRef<Texture> SnowTex { get; private set; }

            public AssetRef<Texture> Normal { get; private set; }

            public AssetRef<Texture> FrostNormal { get; private set; }
        }

        public Texture GetJacketTexture(Outerwear outerwear) {
            // Find scans the list in order and returns the first entry whose Jacket equals the
            // argument, so when one Outerwear has several entries the later ones are never read.
            var item = jackets.Find(jacket => jacket.Jacket == outerwear);

            if (item != null) {
                // The AssetRef<Texture> is handed back through a conversion to Texture; the other
                // three getters do the same with their own field.
                return item.JacketTex;
            } else {
                return null;
            }
        }

        public Texture GetSnowTexture(Outerwear outerwear) {
            var item = jackets.Find(jacket => jacket.Jacket == outerwear);

            if (item != null) {
                return item.SnowTex;
            } else {
                return null;
            }
        }

        public Texture GetNormalMap(Outerwear outerwear) {
            var item = jackets.Find(jacket => jacket.Jacket == outerwear);

            if (item != null) {
                return item.Normal;
            } else {
                return null;
            }
        }

        public Texture GetFrostNormalMap(Outerwear outerwear) {
            var item = jackets.Find(jacket => jacket.Jacket == outerwear);

            if (item != null) {
                return item.FrostNormal;
            } else {
                return null;
            }
        }
    }
}
