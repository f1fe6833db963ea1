// Stand-in for EnhancedUI.EnhancedScroller: a vertical list in a ScrollRect whose rows (cell
// views) its delegate supplies. ReloadData asks the delegate for the number of cells, each size
// and each cell view, and stacks the views top to bottom in the ScrollRect's content; views of
// the last load go back to a pool that GetCellView takes from before making new ones.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        internal EnhancedScrollerCellView prefab;
    }

    [RequireComponent(typeof(ScrollRect))]
    public class EnhancedScroller : MonoBehaviour
    {
        private readonly List<EnhancedScrollerCellView> activeCellViews = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> recycledCellViews = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public ScrollRect ScrollRect
        {
            get { return GetComponent<ScrollRect>(); }
        }

        private RectTransform Container
        {
            get { return ScrollRect != null && ScrollRect.content != null ? ScrollRect.content : (RectTransform)transform; }
        }

        /// <summary>A view of the prefab: one that went back to the pool, or a new copy.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView cellView = recycledCellViews.Find(view => view != null && view.prefab == cellPrefab);
            if (cellView != null)
            {
                recycledCellViews.Remove(cellView);
                return cellView;
            }
            cellView = Instantiate(cellPrefab, Container);
            cellView.prefab = cellPrefab;
            return cellView;
        }

        /// <summary>Rebuilds the list from the delegate; unless keepPosition, the view goes back to
        /// the top.</summary>
        public void ReloadData(bool keepPosition = false)
        {
            foreach (EnhancedScrollerCellView view in activeCellViews)
                if (view != null)
                {
                    view.gameObject.SetActive(false);
                    recycledCellViews.Add(view);
                }
            activeCellViews.Clear();
            if (Delegate == null)
                return;

            RectTransform container = Container;
            float offset = 0f;
            int count = Delegate.GetNumberOfCells(this);
            for (int dataIndex = 0; dataIndex < count; dataIndex++)
            {
                float size = Delegate.GetCellViewSize(this, dataIndex);
                EnhancedScrollerCellView view = Delegate.GetCellView(this, dataIndex, dataIndex);
                view.transform.SetParent(container, false);
                view.transform.SetSiblingIndex(dataIndex);
                view.gameObject.SetActive(true);
                if (view.transform is RectTransform rect)
                {
                    rect.anchorMin = new Vector2(0f, 1f);
                    rect.anchorMax = new Vector2(1f, 1f);
                    rect.pivot = new Vector2(0.5f, 1f);
                    rect.sizeDelta = new Vector2(0f, size);
                    rect.anchoredPosition = new Vector2(0f, -offset);
                }
                activeCellViews.Add(view);
                offset += size;
            }
            container.sizeDelta = new Vector2(container.sizeDelta.x, offset);
            if (!keepPosition && ScrollRect != null)
                ScrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
