using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.Util;

namespace C1.WPF.FlexGrid
{
    #region ** CellRange struct
    /// <summary>
    /// A rectangular range of cells. Row and Column are the cursor corner, Row2 and Column2 the
    /// anchor, so a range may be given in reverse; TopRow, BottomRow, LeftColumn and RightColumn
    /// are its normalized bounds.
    /// </summary>
    public struct CellRange
    {
        int _row, _col, _row2, _col2;

        /// <summary>
        /// Initializes a range holding a single cell.
        /// </summary>
        public CellRange(int row, int col) : this(row, col, row, col) { }
        /// <summary>
        /// Initializes a range from its cursor (row, col) and anchor (row2, col2) corners.
        /// </summary>
        public CellRange(int row, int col, int row2, int col2)
        {
            _row = row; _col = col; _row2 = row2; _col2 = col2;
        }
        /// <summary>
        /// Initializes a range from the Grid.Row, Grid.Column and span properties of an element.
        /// </summary>
        public CellRange(UIElement e)
        {
            _row = (int)e.GetValue(Grid.RowProperty);
            _col = (int)e.GetValue(Grid.ColumnProperty);
            _row2 = _row + (int)e.GetValue(Grid.RowSpanProperty) - 1;
            _col2 = _col + (int)e.GetValue(Grid.ColumnSpanProperty) - 1;
        }
        /// <summary>
        /// Gets an invalid range; GridPanel.Invalidate takes it for the whole panel.
        /// </summary>
        public static CellRange Empty
        {
            get { return new CellRange(-1, -1); }
        }
        public int Row { get { return _row; } set { _row = value; } }
        public int Column { get { return _col; } set { _col = value; } }
        public int Row2 { get { return _row2; } set { _row2 = value; } }
        public int Column2 { get { return _col2; } set { _col2 = value; } }
        public int TopRow { get { return Math.Min(_row, _row2); } }
        public int BottomRow { get { return Math.Max(_row, _row2); } }
        public int LeftColumn { get { return Math.Min(_col, _col2); } }
        public int RightColumn { get { return Math.Max(_col, _col2); } }
        public int RowSpan { get { return BottomRow - TopRow + 1; } }
        public int ColumnSpan { get { return RightColumn - LeftColumn + 1; } }
        /// <summary>
        /// Gets whether all four indices are set (header queries with -1 are not valid ranges).
        /// </summary>
        public bool IsValid
        {
            get { return _row > -1 && _col > -1 && _row2 > -1 && _col2 > -1; }
        }
        public bool IsSingleCell
        {
            get { return _row == _row2 && _col == _col2; }
        }
        /// <summary>
        /// Gets every cell of the range as a single-cell range, row by row.
        /// </summary>
        public IEnumerable<CellRange> Cells
        {
            get
            {
                int r2 = BottomRow, c1 = LeftColumn, c2 = RightColumn;
                for (int r = TopRow; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        yield return new CellRange(r, c);
            }
        }
        /// <summary>
        /// Collapses the range to a single cell.
        /// </summary>
        public void SetRange(int row, int col)
        {
            _row = _row2 = row;
            _col = _col2 = col;
        }
        public bool ContainsRow(int row)
        {
            return row >= TopRow && row <= BottomRow;
        }
        public bool ContainsColumn(int col)
        {
            return col >= LeftColumn && col <= RightColumn;
        }
        public bool Contains(int row, int col)
        {
            return ContainsRow(row) && ContainsColumn(col);
        }
        public bool Contains(CellRange rng)
        {
            return ContainsRow(rng.TopRow) && ContainsRow(rng.BottomRow) && ContainsColumn(rng.LeftColumn) && ContainsColumn(rng.RightColumn);
        }
        public bool Intersects(CellRange rng)
        {
            return rng.TopRow <= BottomRow && rng.BottomRow >= TopRow && rng.LeftColumn <= RightColumn && rng.RightColumn >= LeftColumn;
        }
        /// <summary>
        /// Gets the normalized overlap of two ranges, or Empty when they do not overlap.
        /// </summary>
        public CellRange Intersection(CellRange rng)
        {
            if (!Intersects(rng))
                return Empty;
            return new CellRange(Math.Max(TopRow, rng.TopRow), Math.Max(LeftColumn, rng.LeftColumn),
                Math.Min(BottomRow, rng.BottomRow), Math.Min(RightColumn, rng.RightColumn));
        }
        public static bool operator ==(CellRange r1, CellRange r2)
        {
            return r1._row == r2._row && r1._col == r2._col && r1._row2 == r2._row2 && r1._col2 == r2._col2;
        }
        public static bool operator !=(CellRange r1, CellRange r2)
        {
            return !(r1 == r2);
        }
        public override bool Equals(object obj)
        {
            return obj is CellRange && this == (CellRange)obj;
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(_row, _col, _row2, _col2);
        }
    }
    #endregion

    #region ** CellRange
    /// <summary>
    /// Represents a CellRange event arguments.
    /// </summary>
    public class CellRangeEventArgs : CancelEventArgs
    {
        // ** fields
        CellRange _range;
        /// <summary>
        /// The panel gives the cell type; Row and Column are the top-left cell of the range.
        /// </summary>
        GridPanel _panel;
        /// <summary>
        /// Initializes a new instance of the <see cref="CellRangeEventArgs"/> class.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="range">The range.</param>
        public CellRangeEventArgs(GridPanel panel, CellRange range)
        {
            _panel = panel;
            _range = range;
        }
        /// <summary>
        /// Gets the <see cref="GridPanel"/> that contains this range.
        /// </summary>
        public GridPanel Panel
        {
            get { return _panel; }
        }
        /// <summary>
        /// Gets the type of cells contained in the range.
        /// </summary>
        public CellType CellType
        {
            get { return _panel.CellType; }
        }
        /// <summary>
        /// Gets the <see cref="CellRange"/> that is about to change.
        /// </summary>
        public CellRange CellRange
        {
            get { return _range; }
        }
        /// <summary>
        /// Gets the row where range is about to change.
        /// </summary>
        public int Row
        {
            get { return _range.Row; }
        }
        /// <summary>
        /// Gets the column where range is about to change.
        /// </summary>
        public int Column
        {
            get { return _range.Column; }
        }
    }
    #endregion

    #region ** CellEditEventArgs
    /// <summary>
    /// Represents the CellEditEventArgs
    /// </summary>
    public class CellEditEventArgs : CellRangeEventArgs
    {
        // ** fields
        FrameworkElement _editor;
        /// <summary>
        /// Records whether the caller requested a cancel; the inherited Cancel is what handlers set
        /// to veto the operation.
        /// </summary>
        bool _cancelEdits;
        /// <summary>
        /// Initializes a new instance of the <see cref="CellEditEventArgs"/> class.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="range">The range.</param>
        /// <param name="editor">The editor.</param>
        /// <param name="cancelEdits">Whether we are cancelling the edit.</param>
        public CellEditEventArgs(GridPanel panel, CellRange range, FrameworkElement editor, bool cancelEdits)
            : base(panel, range)
        {
            _editor = editor;
            _cancelEdits = cancelEdits;
        }
        /// <summary>
        /// Gets a value indicating whether the edits were cancelled.
        /// </summary>
        public bool CancelEdits
        {
            get { return _cancelEdits; }
        }
        /// <summary>
        /// Gets the editor related to this event.
        /// </summary>
        /// <remarks>
        /// This property can be replaced with a different editor if desired.
        /// </remarks>
        public FrameworkElement Editor
        {
            get { return _editor; }
            // Only the grid may replace the editor, for example after a PrepareCellForEdit
            // handler.
            internal set { _editor = value; }
        }
    }
    #endregion
}
