// Stand-in for UnityEngine.UI.ScrollRect: a view onto a content rectangle that is moved to
// scroll. The normalized positions are computed from where the content lies in the view (this
// object's rectangle): 0 shows the content's left or bottom edge, 1 its right or top edge.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>How far the view has scrolled over the content hidden along the axis; with no
        /// hidden content, 1 if the view starts past the content's start, else 0.</summary>
        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null)
                return 0f;
            ContentInView(axis, out float viewMin, out float contentMin, out float hidden);
            if (hidden <= 0f)
                return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        /// <summary>Moves the content so the view shows it at the normalized position.</summary>
        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
                return;
            ContentInView(axis, out float viewMin, out float contentMin, out float hidden);
            float offset = viewMin - value * hidden - contentMin;
            Vector2 position = m_Content.anchoredPosition;
            m_Content.anchoredPosition = axis == 0 ? new Vector2(position.x + offset, position.y) : new Vector2(position.x, position.y + offset);
        }

        /// <summary>Along the axis, in the view's space: where the view and the content start, and
        /// how much longer the content is than the view.</summary>
        private void ContentInView(int axis, out float viewMin, out float contentMin, out float hidden)
        {
            var view = (RectTransform)transform;
            Rect viewRect = view.rect;
            Rect contentRect = m_Content.rect;
            Vector3 min = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(contentRect.xMin, contentRect.yMin, 0f)));
            Vector3 max = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(contentRect.xMax, contentRect.yMax, 0f)));
            viewMin = axis == 0 ? viewRect.xMin : viewRect.yMin;
            contentMin = axis == 0 ? Mathf.Min(min.x, max.x) : Mathf.Min(min.y, max.y);
            float contentSize = axis == 0 ? Mathf.Abs(max.x - min.x) : Mathf.Abs(max.y - min.y);
            hidden = contentSize - (axis == 0 ? viewRect.width : viewRect.height);
        }
    }
}
