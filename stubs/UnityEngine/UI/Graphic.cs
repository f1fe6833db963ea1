// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Text, Image and RawImage, the
// mesh types VertexHelper and BaseMeshEffect (with Outline), and ICanvasRaycastFilter. They hold
// what they would show; nothing is drawn, so no mesh is built.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Lets a component refuse raycasts at some points of the graphics at or under it.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The nearest enabled canvas at or above this graphic.</summary>
        public Canvas canvas
        {
            get
            {
                foreach (Canvas found in GetComponentsInParent<Canvas>())
                    if (found.enabled)
                        return found;
                return null;
            }
        }

        private static Material uiDefaultMaterial;

        /// <summary>The material a graphic without one uses: one shared "UI/Default" material.</summary>
        public virtual Material defaultMaterial
        {
            get { return uiDefaultMaterial ?? (uiDefaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        /// <summary>The material set, or else the default one.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        /// <summary>Whether the point hits this graphic: not if an enabled filter on it or above it
        /// (a CanvasGroup that blocks no raycasts, a component's own test) refuses the point.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (ICanvasRaycastFilter filter in t.GetComponents<ICanvasRaycastFilter>())
                    if ((!(filter is Behaviour behaviour) || behaviour.enabled) && !filter.IsRaycastLocationValid(sp, eventCamera))
                        return false;
            return true;
        }

        /// <summary>Marks the graphic for a rebuild of its look: nothing is drawn, so there is
        /// nothing to rebuild.</summary>
        public virtual void SetAllDirty()
        {
        }

        /// <summary>Fills the mesh this graphic shows: nothing is drawn, so it is empty.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>The part of a filled image shown, from 0 to 1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        /// <summary>The part of the texture shown, in texture coordinates.</summary>
        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }

        /// <summary>Sizes the rectangle to the texture's pixels in uvRect, its anchors together.</summary>
        public void SetNativeSize()
        {
            if (m_Texture == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2((float)Math.Round(m_Texture.width * m_UVRect.width), (float)Math.Round(m_Texture.height * m_UVRect.height));
        }
    }

    /// <summary>A UI mesh being built: vertices and the triangles over them.</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount
        {
            get { return vertices.Count; }
        }

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        /// <summary>Puts the triangles' vertices into stream, three for each triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in indices)
                stream.Add(vertices[index]);
        }

        /// <summary>Adds triangles given as vertices, three for each triangle.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (UIVertex vertex in verts)
            {
                indices.Add(vertices.Count);
                vertices.Add(vertex);
            }
        }
    }

    /// <summary>A component that changes the mesh of the graphic beside it.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Draws the mesh again behind itself, in effectColor, moved by effectDistance to each
    /// of four diagonal sides.</summary>
    public class Outline : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;
            var original = new List<UIVertex>();
            vh.GetUIVertexStream(original);
            var result = new List<UIVertex>();
            float x = m_EffectDistance.x, y = m_EffectDistance.y;
            foreach (Vector2 offset in new[] { new Vector2(x, y), new Vector2(x, -y), new Vector2(-x, y), new Vector2(-x, -y) })
                foreach (UIVertex vertex in original)
                {
                    UIVertex copy = vertex;
                    copy.position = new Vector3(vertex.position.x + offset.x, vertex.position.y + offset.y, vertex.position.z);
                    copy.color = m_EffectColor;
                    result.Add(copy);
                }
            result.AddRange(original);
            vh.Clear();
            vh.AddUIVertexTriangleStream(result);
        }
    }
}
