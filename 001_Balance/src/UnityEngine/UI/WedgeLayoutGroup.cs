/*
 * Grid layout whose rows are pushed sideways by an amount that grows from the outer rows toward
 * the middle, which gives a wedge-shaped grid. The horizontal pass only sets each child's anchors
 * and size. The vertical pass works out the grid size the way GridLayoutGroup does. It then places
 * children on both axes and adds the row offset to the horizontal position.
 */
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class WedgeLayoutGroup : GridLayoutGroup
    {
        /// <summary>
        /// Sideways shift for each row step away from an edge row, measured in cell widths.
        /// </summary>
        [SerializeField] private float cellsStartOffset;

        public float CellsStartOffset
        {
            get => cellsStartOffset;
            set => cellsStartOffset = value;
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            // Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
            // and only vertical values when invoked for the vertical axis.
            // However, in this case we set both the horizontal and vertical position when invoked for the vertical axis.
            // Since we only set the horizontal position and not the size, it shouldn't affect children's layout,
            // and thus shouldn't break the rule that all horizontal layout must be calculated before all vertical layout.

            if (axis == 0)
            {
                // Only set the sizes when invoked for horizontal axis, not the positions.
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform rect = rectChildren[i];

                    // Marks anchors, position and size as driven by this layout, so they cannot be
                    // edited by hand.
                    m_Tracker.Add(this, rect,
                        DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition |
                        DrivenTransformProperties.SizeDelta);

                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = cellSize;
                }

                return;
            }

            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;

            int cellCountX = 1;
            int cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                // The 0.001 keeps an exact division from rounding up because of float error: 6
                // children in 3 columns give 2 rows.
                cellCountY = Mathf.CeilToInt(rectChildren.Count/(float) cellCountX - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                cellCountX = Mathf.CeilToInt(rectChildren.Count/(float) cellCountY - 0.001f);
            }
            else
            {
                // A zero or negative step per cell makes the count along this axis unbounded.
                if (cellSize.x + spacing.x <= 0)
                    cellCountX = int.MaxValue;
                else
                    cellCountX = Mathf.Max(1,
                        Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

                if (cellSize.y + spacing.y <= 0)
                    cellCountY = int.MaxValue;
                else
                    cellCountY = Mathf.Max(1,
                        Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }

            // UpperLeft, UpperRight, LowerLeft and LowerRight map to 0 through 3, so cornerX is 1
            // for the right corners and cornerY is 1 for the lower ones.
            int cornerX = (int) startCorner % 2;
            int cornerY = (int) startCorner / 2;

            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                // Actual counts are clamped to what the children fill, so a short list is not laid
                // out as a full grid.
                actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
                actualCellCountY = Mathf.Clamp(cellCountY, 1,
                    Mathf.CeilToInt(rectChildren.Count/(float) cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
                actualCellCountX = Mathf.Clamp(cellCountX, 1,
                    Mathf.CeilToInt(rectChildren.Count/(float) cellsPerMainAxis));
            }

            Vector2 requiredSpace = new Vector2(
                actualCellCountX*cellSize.x + (actualCellCountX - 1)*spacing.x,
                actualCellCountY*cellSize.y + (actualCellCountY - 1)*spacing.y
            );
            // GetStartOffset places the occupied block inside the padding according to
            // childAlignment.
            Vector2 startOffset = new Vector2(
                GetStartOffset(0, requiredSpace.x),
                GetStartOffset(1, requiredSpace.y)
            );

            for (int i = 0; i < rectChildren.Count; i++)
            {
                int positionX;
                int positionY;
                if (startAxis == Axis.Horizontal)
                {
                    // Children fill the main axis first: with 3 cells per row, child 7 lands in
                    // column 1, row 2.
                    positionX = i%cellsPerMainAxis;
                    positionY = i/cellsPerMainAxis;
                }
                else
                {
                    positionX = i/cellsPerMainAxis;
                    positionY = i%cellsPerMainAxis;
                }

                // Mirrors the index so that filling starts from the chosen corner.
                if (cornerX == 1)
                    positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1)
                    positionY = actualCellCountY - 1 - positionY;

                var half = cellCountY/2;
                // Each row shifts by its distance to the nearer edge row. With cellCountY 5, rows
                // 0 to 4 get 0, 1, 2, 1, 0 steps; with cell width 100 and CellsStartOffset 0.5
                // that is 0, 50, 100, 50, 0 units. A count of 4 gives 0, 1, 1, 0.
                var offset = cellSize[0]*CellsStartOffset*(positionY < half ? positionY : cellCountY-positionY -1);
                
                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + offset + (cellSize[0] + spacing[0])*positionX,
                    cellSize[0]);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1])*positionY,
                    cellSize[1]);
            }
        }
    }
}
