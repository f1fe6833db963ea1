// Stand-in for UnityEngine.Canvas, CanvasGroup, RectOffset and UIVertex: the UI's root and
// grouping components and two of its value types. Nothing is drawn.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";

        /// <summary>The camera a screen-space canvas is seen through; none for an overlay.</summary>
        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        /// <summary>Brings every active layout group's layout up to date: each computes its input,
        /// then sets its children, horizontally and then vertically.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (LayoutGroup group in FindObjectsOfType<LayoutGroup>())
            {
                if (!group.IsActive())
                    continue;
                group.CalculateLayoutInputHorizontal();
                group.SetLayoutHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutVertical();
            }
        }
    }

    /// <summary>Fades its objects and sets whether they take pointer input.</summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return blocksRaycasts;
        }
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public int left
        {
            get { return m_Left; }
            set { m_Left = value; }
        }

        public int right
        {
            get { return m_Right; }
            set { m_Right = value; }
        }

        public int top
        {
            get { return m_Top; }
            set { m_Top = value; }
        }

        public int bottom
        {
            get { return m_Bottom; }
            set { m_Bottom = value; }
        }

        public int horizontal
        {
            get { return m_Left + m_Right; }
        }

        public int vertical
        {
            get { return m_Top + m_Bottom; }
        }
    }

    /// <summary>One vertex of a UI mesh.</summary>
    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}
