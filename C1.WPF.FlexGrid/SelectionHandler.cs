using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.FlexGrid
{
    internal class SelectionHandler
    {
        #region ** fields

        C1FlexGrid _grid;                                   // the C1FlexGrid that owns this
        CellRange _sel = CellRange.Empty;                   // current selected cells
        SelectionMode _selMode = SelectionMode.CellRange;   // user-specified selection mode
        CellRangeDictionary _invCells = new CellRangeDictionary();  // helps manage updates

        #endregion

        #region ** initialization

        // ctor
        internal SelectionHandler(C1FlexGrid grid)
        {
            _grid = grid;
        }

        #endregion

        #region ** object model

        /// <summary>
        /// Gets or sets the way individual cells can be selected.
        /// </summary>
        /// 
        /// <remarks>
        /// <para>The <b>C1FlexGrid</b> provides five selection modes:</para>
        /// <list type="table">
        /// <item><term><b>Cell</b>:</term><description>The grid does not allow multiple cell selections, clicking a cell deselects the current selection and selects the new cell.</description></item>
        /// <item><term><b>CellRange</b></term><description>The same behavior displayed by Windows applications such as Word and Excel. This is the default value for the property.</description></item>
        /// <item><term><b>Row</b></term><description>The grid selects rows instead of individual cells.</description></item>
        /// <item><term><b>RowRange</b></term><description>This setting is similar to Row except that the grid also allows multiple row selections.</description></item>
        /// <item><term><b>ListBox</b></term><description>An alternative selection mode where clicking on an item toggles its selection state. 
        /// This mode is useful for implementing filter or selection lists. Use the <see cref="C1.WPF.FlexGrid.Row.IsSelected"/> or <see cref="C1.WPF.FlexGrid.Column.IsSelected"/> properties to get or set the selection value for individual rows and columns.</description></item>
        /// </list>
        /// </remarks>
        public SelectionMode SelectionMode
        {
            get
            {
                return _selMode;
            }
            set
            {
                if (value != _selMode)
                {
                    _selMode = value;
                    _grid.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current selection.
        /// </summary>
        /// <remarks>
        /// If the user specifies a new selection, the grid will adjust it based on the
        /// current <see cref="SelectionMode"/> setting.
        /// </remarks>
        public CellRange Selection
        {
            get
            {
                return _sel;
            }
            set
            {
                Select(value.Row, value.Column, value.Row2, value.Column2, true);
            }
        }

        /// <summary>
        /// Changes the selection.
        /// </summary>
        public void Select(int row, int col, int row2, int col2, bool scrollIntoView)
        {
            // adjust selection
            CellRange old = _sel;
            CellRange sel = _sel;
            // Negative arguments keep the matching coordinate of the current selection, so callers
            // can change only the cursor or only the extent.
            if (row > -1) sel.Row = row;
            if (col > -1) sel.Column = col;
            if (row2 > -1) sel.Row2 = row2;
            if (col2 > -1) sel.Column2 = col2;
            sel = AdjustSelection(sel, false);

            // no further processing if selection didn't change
            if (sel == _sel)
            {
                if (scrollIntoView)
                {
                    _grid.ScrollIntoView(sel.Row, sel.Column);
                }
                return; 
            }

            // changing, give a chance to cancel before committing
            var e = new CellRangeEventArgs(_grid.Cells, sel);
            // Listeners see the proposed range and may cancel; if they do, nothing changes and no
            // scrolling happens.
            _grid.OnSelectionChanging(e);
            if (e.Cancel)
            { return; }

            // The selection is not committed while an editor is open, even though the
            // SelectionChanging event has already been raised and not cancelled.
            if (this._grid.ActiveEditor != null)
            { return; }

            // commit new selection
            _sel = sel;
            // update row flags
            if (_grid.SelectionMode == SelectionMode.ListBox)
            {
                var rows = _grid.Rows;
                for (int r = 0; r < rows.Count; r++)
                {
                    // In ListBox mode the row Selected flags mirror the new range and are
                    // rewritten for every row, so each row's flag is set every time the selection
                    // changes.
                    rows[r].SetFlag(RowColFlags.Selected, sel.ContainsRow(r));
                }
            }
            _grid.UpdateSelectedItems();
            if (scrollIntoView)
            {
                _grid.ScrollIntoView(sel.Row, sel.Column);
            }

            // invalidate old and new selections
            InvalidateDelta(old, sel);

            // update column/row header background (take merging into account)
            if (_grid.ColumnHeaderSelectedBackground != null)
            {
                UpdateHeaderBackground(true);
            }
            if (_grid.RowHeaderSelectedBackground != null)
            {
                UpdateHeaderBackground(false);
            }

            _grid.UpdateMarquee();

            // notify changed
            _grid.OnSelectionChanged(e);
        }

        private void InvalidateDelta(CellRange oldSel, CellRange newSel)
        {
            foreach (var r in GetRangeDelta(oldSel, newSel).Keys)
            {
                if (_grid.IsRangeValid(r))
                {
                    var factory = _grid.GetCellFactory();
                    // Merged cells are looked up first so the whole merged block gets the new
                    // brushes, not just the one cell inside it.
                    var nr = _grid.GetMergedRange(_grid.Cells, r);
                    // A throwaway cell is built for the range to learn the brushes it would have
                    // in its new selected state, then its brushes are copied onto the live element
                    // and it is disposed, instead of rebuilding the visible cell.
                    var comp = factory.CreateCell(_grid, CellType.Cell, nr) as Border;

                    if (comp != null)
                    {
                        var elem = _grid.Cells.GetCellElement(nr) as Border;
                        if (elem != null)
                        {
                            // A cell whose content changes with its state (the drop-down button
                            // of the cursor cell) is built again; the others take the new brushes.
                            if (elem.Child?.GetType() != comp.Child?.GetType())
                                _grid.Cells.Invalidate(nr);
                            else
                                CopyBrushes(elem, comp);
                        }

                        factory.DisposeCell(_grid, CellType.Cell, comp);
                    }
                }
            }
        }

        private void CopyBrushes(DependencyObject dst, DependencyObject src)
        {
            //get fields only work for the exact same run-time type
            var type = dst.GetType();
            if (type == src.GetType())
            {
                // Only public static DependencyProperty fields of the exact runtime type are
                // walked; this catches brush properties without knowing the element type in
                // advance.
                foreach (var fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    var dp = fi.GetValue(null) as DependencyProperty;
                    if (dp != null)
                    {
                        // Only local values are read, so brushes coming from styles or inheritance
                        // on the freshly built cell are not copied over.
                        var brush = src.ReadLocalValue(dp) as Brush;

                        if (brush != null)
                        {
                            dst.SetValue(dp, brush);
                        }
                        // a brush the fresh cell leaves unset, such as a cursor foreground the
                        // cell no longer has, is cleared on the live element
                        else if (dst.ReadLocalValue(dp) is Brush)
                        {
                            dst.ClearValue(dp);
                        }
                    }
                }

                var s = src as Border;
                var d = dst as Border;

                if (s != null && d != null)
                {
                    src = s.Child;
                    dst = d.Child;

                    // A child that is a Control from another assembly is left alone, so only this
                    // library's own elements get their brushes overwritten.
                    var skipit = src is Control && src.GetType().Assembly != GetType().Assembly;
                    if (!skipit && src != null && dst != null)
                    {
                        CopyBrushes(dst, src);
                    }
                }
            }
        }

        private void UpdateHeaderBackground(bool columns)
        {
            // get panel, background, and selected brushes
            var panel = columns
                ? _grid.ColumnHeaders
                : _grid.RowHeaders;

            var bg = columns
                ? _grid.ColumnHeaderBackground
                : _grid.RowHeaderBackground;

            var selBg = columns
                ? _grid.ColumnHeaderSelectedBackground
                : _grid.RowHeaderSelectedBackground;

            // update children
            panel.UpdateLayout();
            foreach (var child in panel.Children)
            {
                var ctl = child as Border;
                if (ctl != null)
                {
                    var range = new CellRange(ctl);
                    if (columns)
                    {
                        range.Row = -1;
                    }
                    else
                    {
                        range.Column = -1;
                    }
                    // Headers are rebuilt from each Border's own range with the other axis set to
                    // -1, so GetSelectedState treats them as whole-column or whole-row headers.
                    ctl.Background = GetSelectedState(range) == SelectedState.None
                        ? bg : selBg;
                }
            }
        }

        /// <summary>
        /// Determines whether the given cell is selected.
        /// </summary>
        /// <remarks>
        /// Notice that if <see cref="SelectionMode"/> is set to <see cref="SelectionMode.ListBox" /> the cursor and the selection are independent.
        /// </remarks>
        /// <param name="range">The <see cref="CellRange"/> to check.</param>
        /// <returns>A value from <see cref="SelectedState"/> enumeration indicating the selection state.</returns>
        public SelectedState GetSelectedState(CellRange range)
        {
            // make sure we adjust for the current selection mode
            CellRange sel = _grid.Selection;
            // The cursor cell wins over every other state, even when it also lies inside the
            // selection.
            if (range.Contains(sel.Row, sel.Column))
            {
                return SelectedState.Cursor;
            }
            if (_grid.Rows.IsSelected(range.Row) || _grid.Columns.IsSelected(range.Column))
            {
                return SelectedState.Selected;
            }
            // The selection is widened for the mode and clipped to the view plus frozen areas
            // before the header and intersection tests.
            sel = AdjustSelection(sel, true);
            if ((range.Row < 0 && sel.ContainsColumn(range.Column)) ||
                (range.Column < 0 && sel.ContainsRow(range.Row)))
            {
                return SelectedState.Selected;
            }
            // In ListBox mode only the row and column flags tested above count, not the range
            // itself.
            if (_grid.SelectionMode == SelectionMode.ListBox)
            {   // and ListBox selection is independent
                return SelectedState.None;
            }

            // simple intersection
            if (!range.Intersects(sel))
            {
                return SelectedState.None;
            }

            // selected because it overlaps selection
            return SelectedState.Selected;
        }

        /// <summary>
        /// Extends the current selection in the given direction.
        /// </summary>
        /// <param name="rowMove">Direction to extend the selection on the y-axis.</param>
        /// <param name="colMove">Direction to extend the selection on the x-axis.</param>
        /// <param name="extend">Whether to extend the existing selection.</param>
        /// <param name="pageSize">The page size to use for scrolling.</param>
        public void MoveSelection(SelMove rowMove, SelMove colMove, bool extend, double pageSize)
        {
            var rows = _grid.Rows;
            var cols = _grid.Columns;

            // the active selection end ('Next' is from start to finish, order matters)
            var sel = GetReferenceCell(rowMove, colMove, extend);

            bool hasFocus = C1.Util.Util.ContainsFocus(_grid);

            // handle wrapping when moving horizontally
            if (rowMove == SelMove.NextCell)
            {
                int col = cols.FindVisibleCell(sel.Column, SelMove.Next, pageSize);
                int row = sel.Row;
                if (col == sel.Column)
                {
                    row = rows.FindVisibleCell(row, SelMove.Next, pageSize);
                    if (row > sel.Row)
                    {
                        // The forward then backward search lands on the first visible column even
                        // if column 0 is hidden.
                        col = cols.FindVisibleCell(0, SelMove.Next, pageSize);
                        col = cols.FindVisibleCell(col, SelMove.Previous, pageSize);
                    }
                }
                _grid.Select(row, col, true);
            }
            else if (rowMove == SelMove.PreviousCell)
            {
                int col = cols.FindVisibleCell(sel.Column, SelMove.Previous, pageSize);
                int row = sel.Row;
                if (col == sel.Column)
                {
                    row = rows.FindVisibleCell(row, SelMove.Previous, pageSize);
                    if (row < sel.Row)
                    {
                        // The backward then forward search lands on the last visible column even
                        // if the last column is hidden.
                        col = cols.FindVisibleCell(cols.Count - 1, SelMove.Previous, pageSize);
                        col = cols.FindVisibleCell(col, SelMove.Next, pageSize);
                    }
                }
                _grid.Select(row, col, true);
            }
            else
            {
                // calculate moves individually
                int row = rows.FindVisibleCell(sel.Row, rowMove, pageSize);
                int col = cols.FindVisibleCell(sel.Column, colMove, pageSize);

                // apply them
                if (extend)
                {
                    var oldSel = _grid.Selection;
                    // Extending keeps the far corner of the existing selection as the anchor and
                    // moves only the cursor end.
                    _grid.Select(row, col, oldSel.Row2, oldSel.Column2, true);
                }
                else
                {
                    _grid.Select(row, col, true);
                }

                // update scroll position as needed
                Point scrPos = _grid.ScrollPosition;
                // When the move crosses from scrollable into frozen rows or columns, that scroll
                // axis is reset to 0 so the scrollable area starts at its origin.
                if (sel.Row >= _grid.Rows.Frozen && row < _grid.Rows.Frozen)
                { // reset vertical scroll position when moving to frozen top rows
                    scrPos.Y = 0;
                }
                if (sel.Column >= _grid.Columns.Frozen && col < _grid.Columns.Frozen)
                { // reset horizontal scroll position when moving to frozen left columns
                    scrPos.X = 0;
                }
                _grid.ScrollPosition = scrPos;
            }

            // make sure grid has focus
            if (hasFocus && !C1.Util.Util.ContainsFocus(_grid))
            {
                _grid.Focus();
            }
        }

        // adjust selection based on SelectionMode
        internal CellRange AdjustSelection(CellRange rng, bool invalidating)
        {
            switch (SelectionMode)
            {
                case SelectionMode.Cell:
                    rng = new CellRange(rng.Row, rng.Column);
                    break;
                case SelectionMode.Row:
                    rng.Row2 = rng.Row;
                    // When invalidating, row modes cover every column so whole rows repaint;
                    // otherwise columns stay as given so the stored cursor column is kept.
                    if (invalidating)
                    {
                        rng.Column = 0;
                        rng.Column2 = _grid.Columns.Count - 1;
                    }
                    break;
                case SelectionMode.RowRange:
                case SelectionMode.ListBox:
                    if (invalidating)
                    {
                        rng.Column = 0;
                        rng.Column2 = _grid.Columns.Count - 1;
                    }
                    break;
            }
            if (invalidating)
            {
                // adjust selection for frozen cell ranges
                CellRange vRng = _grid.ViewRange;
                // With frozen columns or rows the view range is stretched back to index 0 so
                // frozen cells still take part after intersection.
                if (_grid.Columns.Frozen > 0)
                {
                    vRng.Column = 0;
                }
                if (_grid.Rows.Frozen > 0)
                {
                    vRng.Row = 0;
                }
                rng = rng.Intersection(vRng);
            }
            return rng;
        }

        // calculate the range difference
        private CellRangeDictionary GetRangeDelta(CellRange r1, CellRange r2)
        {
            // The dictionary field is reused between calls, so the returned collection is only
            // valid until the next call.
            _invCells.Clear();

            // make sure we invalidate embedded cells
            _invCells[new CellRange(r1.Row, r1.Column)] = null;
            _invCells[new CellRange(r2.Row, r2.Column)] = null;

            // make sure we adjust to the actual selection
            r1 = AdjustSelection(r1, true);
            r2 = AdjustSelection(r2, true);

            // skip cells that appear in both selections
            foreach (var r in r1.Cells)
            {
                if (!r2.Contains(r))
                { 
                    _invCells[r] = null; 
                }
            }
            foreach (var r in r2.Cells)
            {
                if (!r1.Contains(r))
                { 
                    _invCells[r] = null; 
                }
            }

            // done, return the list
            return _invCells;
        }

        // gets the reference cell for a selection operation
        private CellRange GetReferenceCell(SelMove rowMove, SelMove colMove, bool extend)
        {
            var sel = _grid.Selection;
            // Only the cursor cell is kept and then grown to its merged block, except in group
            // rows.
            sel.SetRange(sel.Row, sel.Column); // discard current selection
            if (!(_grid.Rows[sel.Row] is GroupRow))
            {
                sel = _grid.GetMergedRange(_grid.Cells, sel);
            }

            // Forward moves start from the bottom or right edge of the merged block so they leave
            // it, rather than landing inside it again.
            if (rowMove == SelMove.Next || rowMove == SelMove.NextCell)
                sel.Row = sel.BottomRow;

            if (colMove == SelMove.Next || colMove == SelMove.NextCell)
                sel.Column = sel.RightColumn;
            return sel;
        }

        #endregion
    }
}
