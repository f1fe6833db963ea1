// Stand-in for UnityEngine.RectTransform, the UI's transform: a rectangle placed by its anchors
// in the parent's rectangle, plus RectTransformUtility (screen points to rectangles),
// DrivenTransformProperties and DrivenRectTransformTracker. A game object gets a RectTransform in
// place of its Transform when one is added (GameObject.UseRectTransform).
//
// anchoredPosition is the pivot's position from the anchor reference point: the point between
// the anchors, in the parent's rectangle, that the pivot weights. It is kept in localPosition, and
// a change of anchors, pivot or size keeps the anchored positions of this rectangle and those
// below it, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Change(() => m_AnchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Change(() => m_AnchorMax = value); }
        }

        /// <summary>The size less the part of the parent's size between the anchors.</summary>
        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { Change(() => m_SizeDelta = value); }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Change(() => m_Pivot = value); }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                Vector2 reference = AnchorReference();
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        /// <summary>The rectangle in this transform's own space, the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect();
                float width = parentRect.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float height = parentRect.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        private Rect ParentRect()
        {
            return parent is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect();
            return new Vector2(
                parentRect.x + parentRect.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                parentRect.y + parentRect.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        private void Change(Action apply)
        {
            var kept = new List<(RectTransform, Vector2)>();
            foreach (Transform t in SelfAndDescendants())
                if (t is RectTransform rectTransform)
                    kept.Add((rectTransform, rectTransform.anchoredPosition));
            apply();
            foreach ((RectTransform rectTransform, Vector2 position) in kept)
                rectTransform.anchoredPosition = position;
        }
    }

    public sealed partial class GameObject
    {
        /// <summary>Gives this object a RectTransform in place of its Transform, where the Transform
        /// was in the hierarchy and with its local position, rotation and scale; returns the
        /// RectTransform it has.</summary>
        internal RectTransform UseRectTransform()
        {
            if (transform is RectTransform existing)
                return existing;
            var rectTransform = new RectTransform();
            rectTransform.Attach(this);
            transform.HandOver(rectTransform);
            components[components.IndexOf(transform)] = rectTransform;
            transform = rectTransform;
            return rectTransform;
        }
    }

    public partial class Transform
    {
        /// <summary>Puts the replacement where this transform is in the hierarchy.</summary>
        internal void HandOver(Transform replacement)
        {
            replacement.parentTransform = parentTransform;
            if (parentTransform != null)
                parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
            parentTransform = null;
            foreach (Transform child in children)
                child.parentTransform = replacement;
            replacement.children.AddRange(children);
            children.Clear();
            replacement.localPosition = localPosition;
            replacement.localRotation = localRotation;
            replacement.localScale = localScale;
        }
    }

    /// <summary>Which values of a RectTransform a layout drives.</summary>
    [Flags]
    public enum DrivenTransformProperties
    {
        AnchoredPosition = 1,
        Anchors = 2,
        SizeDelta = 4,
        Pivot = 8,
    }

    /// <summary>Marks RectTransform values as driven by a component, for Unity's inspector to show
    /// them locked; nothing else reads the marks, so the stand-in keeps none.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where the screen point's ray meets the rectangle's plane, in the rectangle's
        /// space. With no camera (an overlay canvas) screen and world coordinates are the same and
        /// the ray looks along +z. False if the ray runs along the plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            Vector3 direction = Vector3.forward;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(origin);
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.rotation * Vector3.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
                return false;
            Vector3 hit = origin + direction * (Vector3.Dot(rect.position - origin, normal) / along);
            Vector3 local = rect.InverseTransformPoint(hit);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 localPoint) && rect.rect.Contains(localPoint);
        }
    }
}
