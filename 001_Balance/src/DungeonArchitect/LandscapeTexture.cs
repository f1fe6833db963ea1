/*
 * Describes one landscape texture layer as serializable settings: type, diffuse and normal maps,
 * metallic value, and tiling size and offset.
 */
using UnityEngine;

namespace DungeonArchitect
{
    [System.Serializable]
    public class LandscapeTexture
    {
        public LandscapeTextureType textureType;
        public Texture2D diffuse;
        public Texture2D normal;
        public float metallic;
        public Vector2 size = new Vector2(15, 15);
        public Vector2 offset = Vector2.zero;
    }
}
