using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.Util;

namespace C1.WPF.FlexGrid
{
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
