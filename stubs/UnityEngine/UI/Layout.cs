// Stand-in for UnityEngine.UI's layout components: LayoutGroup and its grid, vertical and
// horizontal groups, ContentSizeFitter, LayoutElement and CanvasScaler. They hold their values;
// the built-in groups lay nothing out, while LayoutGroup gives subclasses the helpers to place
// children (GetStartOffset, SetChildAlongAxis). Canvas.ForceUpdateCanvases runs the layout passes.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        protected DrivenRectTransformTracker m_Tracker;

        private readonly List<RectTransform> children = new List<RectTransform>();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The active child rectangles, as of the last CalculateLayoutInputHorizontal.</summary>
        protected List<RectTransform> rectChildren
        {
            get { return children; }
        }

        /// <summary>Collects the active child rectangles into rectChildren.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            children.Clear();
            foreach (Transform child in transform)
                if (child is RectTransform rect && child.gameObject.activeInHierarchy)
                    children.Add(rect);
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        /// <summary>Where children needing the given space start along the axis (0 horizontal, 1
        /// vertical), from the left or top edge: after the padding, plus the share of the space
        /// left over that the child alignment puts before them.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            Rect rect = rectTransform.rect;
            float available = axis == 0 ? rect.width : rect.height;
            float surplus = available - requiredSpaceWithoutPadding - (axis == 0 ? padding.horizontal : padding.vertical);
            float alignment = (axis == 0 ? (int)m_ChildAlignment % 3 : (int)m_ChildAlignment / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }

        /// <summary>Places a child along the axis: anchored to the left (or top) edge, pos from
        /// that edge to the child's near side, and size long.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
                return;
            if (axis == 0)
            {
                rect.anchorMin = new Vector2(0f, rect.anchorMin.y);
                rect.anchorMax = new Vector2(0f, rect.anchorMax.y);
                rect.sizeDelta = new Vector2(size, rect.sizeDelta.y);
                rect.anchoredPosition = new Vector2(pos + size * rect.pivot.x, rect.anchoredPosition.y);
            }
            else
            {
                rect.anchorMin = new Vector2(rect.anchorMin.x, 1f);
                rect.anchorMax = new Vector2(rect.anchorMax.x, 1f);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, size);
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -pos - size * (1f - rect.pivot.y));
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight,
        }

        public enum Axis
        {
            Horizontal,
            Vertical,
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount,
        }

        [SerializeField] private Corner m_StartCorner;
        [SerializeField] private Axis m_StartAxis;
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing;
        [SerializeField] protected Constraint m_Constraint;
        [SerializeField] protected int m_ConstraintCount;

        public Corner startCorner
        {
            get { return m_StartCorner; }
            set { m_StartCorner = value; }
        }

        public Axis startAxis
        {
            get { return m_StartAxis; }
            set { m_StartAxis = value; }
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Sizes its rectangle to its content in Unity; here it lays nothing out.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
    }

    /// <summary>The sizes a layout should give this object; -1 for none.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;

        public float minWidth
        {
            get { return m_MinWidth; }
            set { m_MinWidth = value; }
        }

        public float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }
    }

    /// <summary>Scales a canvas for the screen in Unity; here it holds the resolution the UI was
    /// made for.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
        }
    }
}
