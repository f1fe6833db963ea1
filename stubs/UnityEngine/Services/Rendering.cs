// Stand-in for Unity's rendering objects: Renderer and its kinds (MeshRenderer,
// SkinnedMeshRenderer, SpriteRenderer), Material, Shader, Texture, Texture2D, Sprite, Mesh,
// MeshFilter, CombineInstance, Light, LightType, LensFlare, Projector, Font, MovieTexture,
// RenderSettings, their enums, and UnityEngine.Rendering.ShadowCastingMode. They hold their values
// (a Texture2D its pixels, a Mesh its geometry); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name: the same object for every call with the name.</summary>
        public static Shader Find(string name)
        {
            // Any name gives a shader here, made on the first request and kept. Unity's
            // Shader.Find returns null for a name it has no shader for.
            if (!shaders.TryGetValue(name, out Shader shader) || !shader)
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>A shader with property values. A property exists once it has been given a value,
    /// as the stand-in's shaders declare none of their own.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        /// <summary>
        /// These constructors are internal here, while Unity's Material(Shader) and
        /// Material(Material) constructors are public.
        /// </summary>
        internal Material(Shader shader)
        {
            this.shader = shader;
        }

        internal Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Shader shader { get; set; }

        /// <summary>The drawing order; 2000 is the queue of opaque geometry.</summary>
        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture
        {
            get { return properties.TryGetValue("_MainTex", out object value) ? value as Texture : null; }
            set { properties["_MainTex"] = value; }
        }

        public bool HasProperty(string name)
        {
            return properties.ContainsKey(name);
        }

        public void SetFloat(string name, float value)
        {
            properties[name] = value;
        }

        public float GetFloat(string name)
        {
            return properties.TryGetValue(name, out object value) && value is float f ? f : 0f;
        }

        public void SetColor(string name, Color value)
        {
            properties[name] = value;
        }

        public Color GetColor(string name)
        {
            return properties.TryGetValue(name, out object value) && value is Color c ? c : default(Color);
        }

        public void SetVector(string name, Vector4 value)
        {
            properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return offsets.TryGetValue(name, out Vector2 value) ? value : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            scales[name] = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set
            {
                shared = (Material[])value.Clone();
                instanced = false;
            }
        }

        /// <summary>This renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }

        /// <summary>The first of materials; a renderer with none gets a new default one.</summary>
        public Material material
        {
            get
            {
                if (shared.Length == 0)
                {
                    shared = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" } };
                    instanced = true;
                }
                return materials[0];
            }
            set { materials = new[] { value }; }
        }

        /// <summary>The world box around the mesh drawn (a point at the object without one).</summary>
        public Bounds bounds
        {
            get
            {
                // Only a MeshFilter's mesh is measured here, so a SpriteRenderer or
                // SkinnedMeshRenderer gets the zero-size box at its position. Unity sizes those
                // boxes from the sprite or the skinned mesh.
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var result = new Bounds(transform.position, Vector3.zero);
                if (mesh != null && mesh.vertices.Length > 0)
                {
                    result = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
                    foreach (Vector3 vertex in mesh.vertices)
                        result.Encapsulate(transform.TransformPoint(vertex));
                }
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A picture of width x height pixels, row by row from the bottom-left.</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Gives the texture a new size; its pixels are then undefined (here, clear).</summary>
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }

        /// <summary>The pixel at x, y; coordinates outside repeat or clamp by wrapMode.</summary>
        public Color GetPixel(int x, int y)
        {
            return pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color32[] GetPixels32()
        {
            return pixels.Select(c => (Color32)c).ToArray();
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels(colors.Select(c => (Color)c).ToArray());
        }

        /// <summary>Would upload the pixels to the graphics card; here they are already in use.</summary>
        public void Apply()
        {
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Max(0, Math.Min(x, width - 1));
                y = Math.Max(0, Math.Min(y, height - 1));
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }
    }

    /// <summary>A film to play on a material; there are no frames here, only its playing state.</summary>
    public class MovieTexture : Texture
    {
        public AudioClip audioClip { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>A sprite showing the rect of the texture (the pivot only places it when drawn).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Font : Object
    {
    }

    /// <summary>Geometry: vertices, texture coordinates and the triangles of each submesh.</summary>
    public class Mesh : Object
    {
        internal Vector3[] points = new Vector3[0];
        internal Vector2[] uvs = new Vector2[0];
        internal List<int[]> submeshes = new List<int[]>();

        public Vector3[] vertices
        {
            get { return (Vector3[])points.Clone(); }
            set { points = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = (Vector2[])value.Clone(); }
        }

        /// <summary>The triangles of all submeshes; setting them makes one submesh.</summary>
        public int[] triangles
        {
            get { return submeshes.SelectMany(t => t).ToArray(); }
            set { submeshes = new List<int[]> { (int[])value.Clone() }; }
        }

        public int subMeshCount
        {
            get { return submeshes.Count; }
        }

        public void Clear()
        {
            points = new Vector3[0];
            uvs = new Vector2[0];
            submeshes.Clear();
        }

        /// <summary>Normals serve lighting, which is not done here.</summary>
        public void RecalculateNormals()
        {
        }

        /// <summary>Replaces this mesh by the given submeshes of other meshes, moved by their
        /// transforms when useMatrices; one submesh for all, or one for each when not merged.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var newPoints = new List<Vector3>();
            var newUvs = new List<Vector2>();
            var newSubmeshes = new List<int[]>();
            var merged = new List<int>();
            foreach (CombineInstance instance in combine)
            {
                Mesh mesh = instance.mesh;
                if (mesh == null)
                    continue;
                int first = newPoints.Count;
                newPoints.AddRange(useMatrices ? mesh.points.Select(p => instance.transform.MultiplyPoint3x4(p)) : mesh.points);
                newUvs.AddRange(mesh.uvs.Length == mesh.points.Length ? mesh.uvs : new Vector2[mesh.points.Length]);
                int[] triangles = instance.subMeshIndex < mesh.submeshes.Count ? mesh.submeshes[instance.subMeshIndex] : new int[0];
                IEnumerable<int> moved = triangles.Select(i => i + first);
                if (mergeSubMeshes)
                    merged.AddRange(moved);
                else
                    newSubmeshes.Add(moved.ToArray());
            }
            if (mergeSubMeshes)
                newSubmeshes.Add(merged.ToArray());
            points = newPoints.ToArray();
            uvs = newUvs.ToArray();
            submeshes = newSubmeshes;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        private Mesh shared;
        private bool instanced;

        public Mesh sharedMesh
        {
            get { return shared; }
            set
            {
                shared = value;
                instanced = false;
            }
        }

        /// <summary>This filter's own copy of its mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null)
                    shared = new Mesh { name = shared.name + " Instance", points = shared.points, uvs = shared.uvs, submeshes = new List<int[]>(shared.submeshes) };
                instanced = true;
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public int cullingMask { get; set; } = -1;

        public float shadowBias { get; set; } = 0.05f;

        public float shadowNearPlane { get; set; } = 0.2f;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }

        public int ignoreLayers { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }

        public static float ambientIntensity { get; set; } = 1f;

        public static bool fog { get; set; }

        public static Color fogColor { get; set; }

        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        public static float fogDensity { get; set; } = 0.01f;

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }
}
