using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
[AddComponentMenu("Layout/Auto Grid Layout Group", 153)]
/// <summary>
/// Layout class that arranges cells in a grid-like fashion.
/// This class is the equivalent to a GridLayoutGroup with dynamic width or height, depending on the content
/// </summary>
public class AutoGridLayout : LayoutGroup
{
    /// <summary>
    /// Which corner is the starting corner for the grid.
    /// </summary>
    public enum Corner
    {
        UpperLeft = 0,
        UpperRight = 1,
        LowerLeft = 2,
        LowerRight = 3
    }

    /// <summary>
    /// The grids primary axis.
    /// </summary>
    public enum Axis
    {
        Horizontal = 0,
        Vertical = 1
    }

    /// <summary>
    /// The constraint type on the number of cells per axis.
    /// </summary>
    public enum Constraint
    {
        /// <summary>
        /// Don't constrain the number of cells per axis
        /// </summary>
        Flexible = 0,
        /// <summary>
        /// Constrain the number of cells to the defined count per column
        /// </summary>
        FixedColumnCount = 1,
        /// <summary>
        /// Constrain the number of cells to the defined count per row
        /// </summary>
        FixedRowCount = 2
    }

    [SerializeField] protected bool m_dynamicWidth;
    public bool dynamicWidth { get { return m_dynamicWidth; } set { SetProperty(ref m_dynamicWidth, value); } }

    [SerializeField] protected bool m_dynamicHeight;
    public bool dynamicHeight { get { return m_dynamicHeight; } set { SetProperty(ref m_dynamicHeight, value); } }

    [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
    /// <summary>The corner where the first cell is placed.</summary>
    public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }

    [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
    /// <summary>Which axis to place cells along first.</summary>
    public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }

    [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
    /// <summary>The size to use for each cell in the grid.</summary>
    public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }

    [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
    /// <summary>The spacing to use between layout elements in the grid on both axes.</summary>
    public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

    [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
    /// <summary>Which constraint to use for the GridLayoutGroup.</summary>
    public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }

    [SerializeField] protected int m_ConstraintCount = 2;
    /// <summary>How many cells to use for the constraint.</summary>
    public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); } }

    private Vector2[] cellSizes;
    private int cellsPerMainAxis;
    private int actualCellCountX;
    private int actualCellCountY;
    private int cornerX;
    private int cornerY;
    private Vector2 startOffset;

    /// <summary>
    /// Gives all cells of one main-axis line the largest preferred size in that line, never below
    /// cellSize. Example: cellsPerMainAxis 3, widths 80,120,90 with cellSize 100 make all three
    /// 120.
    /// </summary>
    private void CalculateCellSizes () {

        int cellCount = rectChildren.Count;
        Vector2 currentCellSize = Vector2.zero;

        bool pass;
        float preferredWidth, preferredHeight;
        int lastCellSize = 0;

        cellSizes = new Vector2[cellCount];
        for (int i = 0; i < cellCount; i++) {

            cellSizes[i] = this.cellSize;

            // A new line starts every cellsPerMainAxis cells; the final line is sized after the
            // loop.
            pass = i % cellsPerMainAxis == 0;

            if (pass) {

                // Cells before i get the line maximum; cell i itself starts the next line.
                if (i > 0) {
                    // Set the previous elements
                    for (int j = lastCellSize; j < i; j++) {
                        cellSizes[j] = currentCellSize;
                    }
                }

                currentCellSize = this.cellSize;
                lastCellSize = i;
            }

            if (dynamicWidth) {
                preferredWidth = LayoutUtility.GetPreferredSize (rectChildren [i], 0);

                // if child width is larger than set min width, set that as current width
                if (preferredWidth > currentCellSize.x)
                    currentCellSize.x = preferredWidth;
            }

            if (dynamicHeight) {
                preferredHeight = LayoutUtility.GetPreferredSize (rectChildren [i], 1);

                // if child height is larger than set min height, set that as current height
                if (preferredHeight > currentCellSize.y)
                    currentCellSize.y = preferredHeight;
            }
        }

        for (int j = lastCellSize; j < cellCount; j++) {
            cellSizes[j] = currentCellSize;
        }
    }

    /// <summary>
    /// Flexible mode works only for fixed-size cells; with dynamic width or height it throws.
    /// </summary>
    private void CalculateCells () {

        float width = rectTransform.rect.size.x;
        float height = rectTransform.rect.size.y;

        // calculate cell size rows and columns
        int cellCountX = 1;
        int cellCountY = 1;
        if (m_Constraint == Constraint.FixedColumnCount) {
            cellCountX = m_ConstraintCount;
            // The 0.001 bias keeps float error from adding a row. Example: 6 children, 3 columns
            // gives ceil(1.999)=2.
            cellCountY = Mathf.CeilToInt (rectChildren.Count / (float) cellCountX - 0.001f);
        } else if (m_Constraint == Constraint.FixedRowCount) {
            cellCountY = m_ConstraintCount;
            cellCountX = Mathf.CeilToInt (rectChildren.Count / (float) cellCountY - 0.001f);
        } else {
            if (!dynamicWidth && !dynamicHeight) {

                // infinite column if cell width + spacing is 0 or lower
                if ((cellSize.x + spacing.x) <= 0)
                    cellCountX = int.MaxValue;
                else
                    cellCountX = Mathf.Max (1, Mathf.FloorToInt ((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

                // infinite row if cell height + spacing is 0 or lower
                if ((cellSize.y + spacing.y) <= 0)
                    cellCountY = int.MaxValue;
                else
                    cellCountY = Mathf.Max (1, Mathf.FloorToInt ((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            } else {
                throw new System.Exception ("Flexible Constraint type hasn't been implemented yet.");
            }
        }

        // Corner enum order encodes bits: value % 2 is 1 for right corners, value / 2 is 1 for
        // lower corners.
        cornerX = (int) startCorner % 2;
        cornerY = (int) startCorner / 2;

        if (startAxis == Axis.Horizontal) {
            cellsPerMainAxis = cellCountX;
            // Clamped to the child count so a wide container with few children does not reserve
            // empty columns.
            actualCellCountX = Mathf.Clamp (cellCountX, 1, rectChildren.Count);
            // With no children this upper bound is 0, and Mathf.Clamp then yields 0 instead of 1.
            actualCellCountY = Mathf.Clamp (cellCountY, 1, Mathf.CeilToInt (rectChildren.Count / (float) cellsPerMainAxis));
        } else {
            cellsPerMainAxis = cellCountY;
            actualCellCountY = Mathf.Clamp (cellCountY, 1, rectChildren.Count);
            actualCellCountX = Mathf.Clamp (cellCountX, 1, Mathf.CeilToInt (rectChildren.Count / (float) cellsPerMainAxis));
        }

        // calculate actual cell size
        CalculateCellSizes ();

        Vector2 requiredSpace = Vector2.zero;
        if (dynamicWidth)
            requiredSpace.x = GetRowWidth ();
        else
            requiredSpace.x = actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x;

        if (dynamicHeight)
            requiredSpace.y = GetColumnHeight ();
        else
            requiredSpace.y = actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y;

        startOffset = new Vector2 (GetStartOffset (0, requiredSpace.x), GetStartOffset (1, requiredSpace.y));
    }

    /// <summary>
    /// Sums the cell widths across a row, using the widest row, plus gaps; it relies on
    /// CalculateCellSizes having run.
    /// </summary>
    private float GetRowWidth () {
        int index = 0;
        float rowWidth = 0;
        float widestCell = 0;
        foreach (Vector2 size in cellSizes)
            widestCell = Mathf.Max (widestCell, size.x);
        for (int i = 0; i < actualCellCountX; i++) {
            // For vertical start, column i begins at index i * actualCellCountY; for horizontal
            // start, every column takes the widest row's cell width.
            index = startAxis == Axis.Horizontal ? i : i * actualCellCountY;
            rowWidth += startAxis == Axis.Horizontal ? widestCell : cellSizes [index].x;
        }
        rowWidth += (actualCellCountX - 1) * spacing.x;

        return rowWidth;
    }

    private float GetColumnHeight () {
        int index = 0;
        float columnHeight = 0;
        for (int i = 0; i < actualCellCountY; i++) {
            index = startAxis == Axis.Horizontal ? i * actualCellCountX : i;
            columnHeight += cellSizes [index].y;
        }
        columnHeight += (actualCellCountY - 1) * spacing.y;

        return columnHeight;
    }

    /// <summary>
    /// Dynamic width reports exactly the measured row width as both min and preferred, with no
    /// flexible size.
    /// </summary>
    public override void CalculateLayoutInputHorizontal () {
        base.CalculateLayoutInputHorizontal ();
        CalculateCells ();

        if (dynamicWidth) {
            float width = GetRowWidth ();
            if (Debug.isDebugBuild)
                Debug.Log ("width: " + width);
            SetLayoutInputForAxis (padding.horizontal + width,
                padding.horizontal + width, -1, 0);
        } else {
            int minColumns = 0;
            int preferredColumns = 0;
            if (m_Constraint == Constraint.FixedColumnCount) {
                minColumns = preferredColumns = m_ConstraintCount;
            } else if (m_Constraint == Constraint.FixedRowCount) {
                minColumns = preferredColumns = Mathf.CeilToInt (rectChildren.Count / (float) m_ConstraintCount - 0.001f);
            } else {
                minColumns = 1;
                // Without a constraint, prefers a near-square grid. Example: 10 children give 4
                // columns.
                preferredColumns = Mathf.CeilToInt (Mathf.Sqrt (rectChildren.Count));
            }

            SetLayoutInputForAxis (
                padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
                padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
                -1, 0);
        }
    }

    public override void CalculateLayoutInputVertical () {
        CalculateCells ();

        if (dynamicHeight) {
            float height = GetColumnHeight ();
            SetLayoutInputForAxis (padding.vertical + height, padding.vertical + height, -1, 1);
        } else {

            int minRows = 0;
            if (m_Constraint == Constraint.FixedColumnCount) {
                minRows = Mathf.CeilToInt (rectChildren.Count / (float) m_ConstraintCount - 0.001f);
            } else if (m_Constraint == Constraint.FixedRowCount) {
                minRows = m_ConstraintCount;
            } else {
                float width = rectTransform.rect.size.x;
                // Uses the current rect width to find how many rows the flexible layout needs.
                int cellCountX = Mathf.Max (1, Mathf.FloorToInt ((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                minRows = Mathf.CeilToInt (rectChildren.Count / (float) cellCountX);
            }

            float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
            SetLayoutInputForAxis (minSpace, minSpace, -1, 1);
        }
    }

    public override void SetLayoutHorizontal () {
        SetCellsAlongAxis (0);
    }

    public override void SetLayoutVertical () {
        SetCellsAlongAxis (1);
    }

    private void SetCellsAlongAxis (int axis) {
        // Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
        // and only vertical values when invoked for the vertical axis.
        // However, in this case we set both the horizontal and vertical position when invoked for the vertical axis.
        // Since we only set the horizontal position and not the size, it shouldn't affect children's layout,
        // and thus shouldn't break the rule that all horizontal layout must be calculated before all vertical layout.

        if (axis == 0) {
            // Only set the sizes when invoked for horizontal axis, not the positions.
            for (int i = 0; i < rectChildren.Count; i++) {
                RectTransform rect = rectChildren [i];

                m_Tracker.Add (this, rect,
                    DrivenTransformProperties.Anchors |
                        DrivenTransformProperties.AnchoredPosition |
                        DrivenTransformProperties.SizeDelta);

                // Anchors pinned to the top-left so SetChildAlongAxis offsets measure from the
                // upper-left corner.
                rect.anchorMin = Vector2.up;
                rect.anchorMax = Vector2.up;

                if (dynamicWidth || dynamicHeight)
                    rect.sizeDelta = cellSizes [i];
                else
                    rect.sizeDelta = cellSize;
            }
            return;
        }

        for (int i = 0; i < rectChildren.Count; i++) {
            int positionX;
            int positionY;
            if (startAxis == Axis.Horizontal) {
                positionX = i % cellsPerMainAxis;
                positionY = i / cellsPerMainAxis;
            } else {
                positionX = i / cellsPerMainAxis;
                positionY = i % cellsPerMainAxis;
            }

            if (cornerX == 1)
                positionX = actualCellCountX - 1 - positionX;

            if (cornerY == 1)
                positionY = actualCellCountY - 1 - positionY;

            Vector2 curPos = startOffset;
            if (startAxis == Axis.Horizontal) {
                for (int j = 0; j < positionX; j++) {
                    curPos.x += cellSizes [i].x + spacing.x;
                }
                for (int j = 0; j < positionY; j++) {
                    // Sums heights of the rows above, taking each row's height from its first cell.
                    curPos.y += cellSizes [(cornerY == 1 ? actualCellCountY - 1 - j : j) * cellsPerMainAxis].y + spacing.y;
                }

            } else {
                for (int j = 0; j < positionY; j++) {
                    curPos.y += cellSizes [j].y + spacing.y;
                }
                for (int j = 0; j < positionX; j++) {
                    // Sums widths of the columns to the left, taking each column's width from its
                    // first cell.
                    curPos.x += cellSizes [(cornerX == 1 ? actualCellCountX - 1 - j : j) * cellsPerMainAxis].x + spacing.x;
                }
            }

            SetChildAlongAxis (rectChildren [i], 0, curPos.x, cellSizes [i].x);
            SetChildAlongAxis (rectChildren [i], 1, curPos.y, cellSizes [i].y);
        }
    }
}
