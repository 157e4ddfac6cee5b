/*
 * Turns mouse and key events on a C1FlexGrid into selection, double-click autosizing, row and
 * column resizing, drag reordering, header sorting and wheel scrolling. A left press stores a hit
 * test in _htDown. Later moves hit-test against that same panel into _htMove, and the release
 * decides which action to finish before ResetMouseState clears the shared state. Whether a press
 * starts a resize, a drag or a selection is settled at press time by GetResizeCell and by the cell
 * type that was hit. A 100 ms timer replays the last move while the pointer is outside the pressed
 * panel, and SetCursor keeps the grid's own cursor so it can be put back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.WPF.FlexGrid
{
    // FlexGrid mouse input handler
    internal class MouseHandler
    {
        private const int DBLCLICK_TIME = 500;      // msec
        private const int WHEEL_SCROLLLINES = 3;    // default scrolling changed to 3 rows per click
        private const int WHEEL_DELTA = 120;        // wheel unit
        private const int SCROLL_DELAY = 100;       // msec
        /// <summary>
        /// Pixel tolerance used twice: how close to a header border counts as a resize grip, and
        /// how far the pointer must travel before a row or column drag begins.
        /// </summary>
        private const int THRESHOLD = 3;            // pixels
        private const int AUTOSIZE_EXTRA = 6;       // free space for column autosize

        // Highlight and insert row/column indicator color
        private static SolidColorBrush _brHighlight = new SolidColorBrush(Color.FromArgb(128, 255, 215, 140));
        private static SolidColorBrush _brInsert = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));

        // Mouse event handler fields
        private C1FlexGrid _grid;
        /// <summary>
        /// Non-null only between a tracked press and ResetMouseState; most handlers treat null as
        /// meaning no button is down.
        /// </summary>
        private HitTestInfo _htDown;
        private HitTestInfo _htMove;
        /// <summary>
        /// Previous press, kept across ResetMouseState so the next press can be compared with it
        /// for double-click detection.
        /// </summary>
        private HitTestInfo _htLast;

        // Drag & drop/autoscoll
        private C1.Util.Timer _tmScroll;
        private Rectangle _rcHighlight;
        private Rectangle _rcInsert;

        // Row/Col resizing/moving states
        private CellRange _cellResize;
        private CellRange _dragTarget;
        /// <summary>
        /// Size of the row or column being resized, read when the grip is found; each drag move
        /// adds the mouse delta to it.
        /// </summary>
        private Size _szCell;

        // Mouse event handler utility fields
        private DateTime _dtDown;
        private bool _dblClick;
        /// <summary>
        /// Selected state chosen at the start of a Ctrl-drag in ListBox mode and applied to every
        /// row the drag passes over.
        /// </summary>
        private bool _rowSelState;

        // Cursor state
        private bool _hasCursor;            // grid cursor property changed
        private Cursor _cursor;             // previous grid cursor saved

        // Mouse input handler constructor
        internal MouseHandler(C1FlexGrid grid)
        {
            _grid = grid;
            _grid.MouseMove += _grid_MouseMove;
            _grid.MouseLeave += _grid_MouseLeave;
            _grid.MouseLeftButtonUp += _grid_MouseLeftButtonUp;
            _grid.MouseWheel += _grid_MouseWheel;
            _grid.LostMouseCapture += _grid_LostMouseCapture;
            _grid.KeyDown += _grid_KeyDown;
            // This hook up is done to handle the mouseLeftButtonDown event even when e.Handled = true
            _grid.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(_grid_MouseLeftButtonDown), true);

            _cellResize = _dragTarget = CellRange.Empty;

            // Started by a selection press and stopped by ResetMouseState; ticks every
            // SCROLL_DELAY ms.
            _tmScroll = new C1.Util.Timer();
            _tmScroll.Tick += _tmScroll_Tick;
            _tmScroll.Interval = TimeSpan.FromMilliseconds(SCROLL_DELAY);
        }

        #region object model input events (_grid)

        // Grid mouse leave event handler
        private void _grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // During a press the state is kept when the pointer leaves, so a captured drag can
            // continue; with no press this only recomputes or restores the cursor.
            if (_htDown == null)
            {
                ResetMouseState(e);
            }
        }

        // Grid mouse button down event handler
        private void _grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled here means an inner element already took the press, since the handler was
            // registered with handledEventsToo. The grid then only selects an unselected cell when
            // no editor is open, and does not capture or start a drag.
            if (e.Handled)
            {
                HitTestInfo ht = _grid.HitTest(e);
                if (ht.CellType == CellType.Cell && _grid.ActiveEditor == null && _grid.GetSelectedState(ht.CellRange) == SelectedState.None)
                {
                    // Clicked on an ineditable cell, select the cell in user interaction
                    _grid.Select(ht.CellRange, false);
                }
                return;
            }

            _grid.Focus();

            // On the first press dtPrev is the default DateTime, so the difference exceeds
            // DBLCLICK_TIME and the && stops before htLast, still null, is read.
            DateTime dtPrev = _dtDown;
            HitTestInfo htLast = _htLast;
            _dtDown = DateTime.Now;
            _dblClick = false;

            _htMove = _htLast = _htDown = _grid.HitTest(e);

            // A second press counts as a double click within 500 ms on the same panel and cell
            // range; presses at 0 and 420 ms on one header cell qualify, presses at 0 and 600 ms
            // do not.
            if (_dtDown.Subtract(dtPrev).TotalMilliseconds <= DBLCLICK_TIME
                && _htDown.Panel == htLast.Panel && _htDown.CellRange == htLast.CellRange)
            {
                _dblClick = true;
            }

            // Sets _cellResize and _szCell from _htDown; a press on a resize grip takes priority
            // over selection below.
            GetResizeCell(e);

            CellType ct = _htDown.CellType;
            // Selection starts only when no resize grip was hit and no drag indicator exists.
            if (_cellResize.Column < 0 && _cellResize.Row < 0 && _rcInsert == null)
            {
                if (ct == CellType.Cell || ct == CellType.RowHeader)
                {
                    _htMove = _htDown;
                    // Shift extends from the existing selection instead of starting a new one.
                    HandleSelection(e, (Keyboard.Modifiers & ModifierKeys.Shift) != 0, starting: true);

                    _tmScroll.Start();
                }
            }

            // Any hit on a grid part captures the mouse, so moves and the release still arrive
            // outside the grid; if capture is refused, the press is dropped.
            if (_htDown.CellType != CellType.None)
            {
                if (_grid.CaptureMouse())
                {
                    e.Handled = true;
                }
                else
                {
                    ResetMouseState(e);
                }
            }
        }

        // Grid mouse button left up event handler
        private void _grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases with no tracked press, such as after Escape or lost capture, do nothing.
            if (_htDown == null)
                return;

            // Call the Click or dblClick event
            if (_dblClick)
            {
                // Public Click and DoubleClick handlers run first; setting Handled there
                // suppresses autosizing and every built-in action below.
                _grid.OnDoubleClick(e);
                if (!e.Handled)
                {
                    HandleDoubleClick(e);
                }
            }
            else
            {
                _grid.OnClick(e);
            }

            if (!e.Handled)
            {
                HitTestInfo ht = _grid.HitTest(e);

                // Resizing already changed the size during the moves; the release only raises the
                // Resized event.
                if (_cellResize.Row > -1 || _cellResize.Column > -1)
                {
                    // End resizing
                    if (_cellResize.Row > -1)
                    {
                        _grid.OnResizedRow(new CellRangeEventArgs(_htDown.Panel, _cellResize));
                    }
                    else if (_cellResize.Column > -1)
                    {
                        _grid.OnResizedColumn(new CellRangeEventArgs(_htDown.Panel, _cellResize));
                    }
                }
                else if (ht.CellType != CellType.None && _rcInsert != null)
                {
                    // End row/col dragging
                    HandleRowColDrag();
                }
                else if (_htDown.CellType == ht.CellType && !_dblClick)
                {
                    // Only the cell types of press and release must match, so pressing one column
                    // header and releasing on another sorts the pressed column. A double click
                    // never sorts.
                    if (_htDown.CellType == CellType.ColumnHeader)
                    {
                        // Sorting by column
                        HandleSort();
                    }
                    else if (_htDown.CellType == CellType.TopLeft)
                    {
                        // Select the entire grid
                        _grid.SelectAll();
                    }
                }
            }

            // Reached on every tracked release, so capture, timer, indicators and cursor are
            // always cleared.
            ResetMouseState(e);
        }

        // Grid mouse move event handler
        private void _grid_MouseMove(object sender, MouseEventArgs e)
        {
            // With no press, or a press that hit no panel, a move only updates the resize cursor.
            if (_htDown == null || _htDown.Panel == null)
            {
                HandleMove(e);
                return;
            }

            // Hit-testing against the pressed panel keeps coordinates and indices relative to it,
            // even while the pointer is over another panel or outside the grid.
            _htMove = _htDown.Panel.HitTest(e);

            HandleDrag(e);
        }

        // Grid lost mouse capture
        private void _grid_LostMouseCapture(object sender, MouseEventArgs e)
        {
            ResetMouseState(e);
        }

        // Grid key down event handler
        private void _grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Null args make ResetMouseState restore the saved cursor instead of recomputing
                // the hover cursor.
                ResetMouseState(null);
            }
        }

        // Grid mouse wheeling event handler
        private void _grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // With Ctrl held, this handler does not scroll.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                // Integer math: a standard notch of 120 gives 120*3/120 = 3 lines; a fine delta of
                // 30 gives 0, which the next line turns into 1 line in the wheel's direction.
                // Shift then makes these 30 and 10.
                var lines = (e.Delta * WHEEL_SCROLLLINES / WHEEL_DELTA);
                if (lines == 0) lines = Math.Sign(e.Delta);
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                { // scroll ten times faster with shift
                    lines *= 10;
                }
                var pos = _grid.ScrollPosition;
                // Each line adds one SmallChange of the vertical scrollbar to ScrollPosition.Y.
                pos.Y += lines * _grid.ScrollBarVertical.SmallChange;
                _grid.ScrollPosition = pos;
            }
        }

        #endregion

        #region internal event handlers

        // Drag scrolling timer tick event handler
        private void _tmScroll_Tick(object sender, EventArgs e)
        {
            // _htMove was hit-tested against the pressed panel. If a full grid hit test of the
            // same stored args now lands in another panel, the pointer is outside it, and
            // replaying the move keeps the drag logic running while the mouse is held still.
            if (_htMove != null && _grid.HitTest(_htMove.MouseEventArgs).Panel != _htMove.Panel)
                _grid_MouseMove(sender, _htMove.MouseEventArgs);
        }

        #endregion

        #region mouse handling

        // Handles mouse button double click
        private void HandleDoubleClick(MouseButtonEventArgs e)
        {
            // Get resizing cell range from mouse down position
            CellRange cr = GetResizeCell(e);

            // AutosizeRow or Columns 
            GridPanel panel = _htDown.Panel;
            CellRangeEventArgs ea = new CellRangeEventArgs(panel, cr);

            // GetResizeCell uses _htDown, which is still set at release, so autosizing targets the
            // border grabbed on the second press. A double click away from a grip leaves cr empty
            // and changes nothing.
            if (_htDown.CellType == CellType.ColumnHeader && cr.Column > -1)
            {
                _grid.AutoSizeColumn(cr.Column, AUTOSIZE_EXTRA);
                _grid.OnResizedColumn(ea);
                e.Handled = true;
            }
            else if (_htDown.CellType == CellType.RowHeader && cr.Row > -1)
            {
                _grid.AutoSizeRow(cr.Row, AUTOSIZE_EXTRA);
                _grid.OnResizedRow(ea);
                e.Handled = true;
            }
            else if (_htDown.CellType == CellType.TopLeft)
            {
                // In the top-left area, a double click at a corner can autosize both a fixed row
                // and a fixed column.
                if (cr.Row > -1)
                {
                    _grid.AutoSizeFixedRow(cr.Row, AUTOSIZE_EXTRA);
                    _grid.OnResizedRow(ea);
                    e.Handled = true;
                }

                if (cr.Column > -1)
                {
                    _grid.AutoSizeFixedColumn(cr.Column, AUTOSIZE_EXTRA);
                    _grid.OnResizedColumn(ea);
                    e.Handled = true;
                }
            }
        }

        // Handles mouse move while no button is down
        private void HandleMove(MouseEventArgs e)
        {
            GetResizeCell(e);
            // A row grip takes priority over a column grip; no grip restores the saved cursor.
            SetCursor(_cellResize.Row > -1 ? Cursors.SizeNS : _cellResize.Column > -1 ? Cursors.SizeWE : null);
        }

        // Handles the selection feature
        private void HandleDrag(MouseEventArgs e)
        {
            HitTestInfo ht = _htMove;
            CellType ct = ht.CellType;

            // Mouse button already down... ResizeRows/ResizeColumns or Drag-N-Drop
            if (_htDown.CellType != CellType.None)
            {
                // Delta from the press point, used both for resizing and for the drag start
                // threshold.
                Point p = GetMouseDelta(e);
                double w, h;

                // Resizing takes priority because _cellResize was fixed at press time, so the
                // pointer may move anywhere.
                if (_cellResize.Column > -1)
                {
                    // Resize column
                    w = Math.Max(0, _szCell.Width + p.X);
                    // New size is the start size plus the delta, floored at 0: a 100 px column
                    // dragged 25 px right becomes 125, and dragged 150 px left becomes 0.
                    _htDown.Panel.Columns[_cellResize.Column].Width = new GridLength(w);
                    _grid.OnResizingColumn(new CellRangeEventArgs(_htDown.Panel, _cellResize));
                    // After a column width change, the cells panel is asked to measure again.
                    _grid.Cells.InvalidateMeasure();
                }
                else if (_cellResize.Row > -1)
                {
                    // Resize row
                    h = Math.Max(0, _szCell.Height + p.Y);
                    _htDown.Panel.Rows[_cellResize.Row].Height = h;
                    _grid.OnResizingRow(new CellRangeEventArgs(_htDown.Panel, _cellResize));
                }
                else if (ct == CellType.ColumnHeader && ht.CellRange.IsValid && AllowDragColumn(ht))
                {
                    // Reorder column
                    var ea = new CellRangeEventArgs(_htDown.Panel, _htDown.CellRange);
                    // Raised on every move over a header, both before and after the drag indicator
                    // exists; Cancel skips indicator creation and target updates for that move.
                    _grid.OnDraggingColumn(ea);

                    if (!ea.Cancel)
                    {
                        // The drag starts only after more than THRESHOLD px of horizontal motion
                        // while the pointer is still over the pressed column, so small jitters
                        // remain clicks that sort.
                        if (_rcInsert == null && Math.Abs(p.X) > THRESHOLD && ht.Column == _htDown.Column)
                        {
                            CreateDragRects(ht.CellRange);
                            SetCursor(Cursors.Hand);
                        }

                        if (_rcInsert != null)
                        {
                            UpdateDragTargetCell(e);
                        }
                    }
                }
                else if (ct == CellType.RowHeader && ht.CellRange.IsValid && AllowDragRow(ht))
                {
                    // Reorder row
                    var ea = new CellRangeEventArgs(_htDown.Panel, _htDown.CellRange);
                    _grid.OnDraggingRow(ea);

                    if (!ea.Cancel)
                    {
                        // Same start rule as for columns, using vertical motion and the pressed
                        // row.
                        if (_rcInsert == null && Math.Abs(p.Y) > THRESHOLD && ht.Row == _htDown.Row)
                        {
                            CreateDragRects(ht.CellRange);
                            SetCursor(Cursors.Hand);
                        }

                        if (_rcInsert != null)
                        {
                            UpdateDragTargetCell(e);
                        }
                    }
                }
                else if (ct == CellType.Cell || ct == CellType.RowHeader)
                {
                    // Any other drag over cells or row headers extends the selection from its
                    // anchor.
                    HandleSelection(e, true, starting: false);
                }
            }
        }

        /// <summary>
        /// Selects from the pointer's cell toward the anchor held in Selection.Row2/Column2;
        /// starting marks the press, and extend keeps the anchor instead of collapsing to one cell.
        /// </summary>
        private void HandleSelection(MouseEventArgs e, bool extend, bool starting)
        {
            HitTestInfo ht = _htMove;
            CellRange cr = _grid.Selection;
            CellType ct = ht.CellType;

            // Negative indices, as over a header, are clamped to 0, so dragging above the first
            // row selects from row 0.
            int row = Math.Max(ht.Row, 0);
            int col = Math.Max(ht.Column, 0);

            // A press outside any row selects nothing.
            if (_htDown.Row > -1)
            {
                // for Extended selection mode, allow Ctrl+drag to toggle selection state of rows
                if (_grid.SelectionMode == SelectionMode.ListBox)
                {
                    if (starting)
                    {
                        // The state chosen at the press is the opposite of the pressed row's
                        // state, and it stays fixed for the whole drag.
                        _rowSelState = !_grid.Rows[row].Selected;
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        // With Ctrl held, only this row's Selected flag changes and the range
                        // selection is left as it is.
                        _grid.Rows[row].Selected = _rowSelState;
                        return;
                    }
                }

                // Row/col selection
                if (ct == CellType.RowHeader)
                {
                    // Row selection base on row header
                    int col1 = _grid.Columns.Count - 1;
                    if (extend)
                    {
                        // Row-header selection always spans every column, from 0 to the last.
                        _grid.Select(row, 0, cr.Row2, col1, true);
                    }
                    else
                    {
                        _grid.Select(row, 0, row, col1, true);
                    }
                }
                else if (_htDown.Column > -1)
                {
                    if (extend)
                    {
                        _grid.Select(row, col, cr.Row2, cr.Column2, true);
                    }
                    else
                    {
                        _grid.Select(row, col);
                    }
                }
            }
        }

        // Handles mouse button left up event to end row and column dragging
        private void HandleRowColDrag()
        {
            // _dragTarget holds the insert position, while the Grid.Column of _rcInsert still
            // holds the source column set in CreateDragRects.
            if (_htDown.CellType == CellType.ColumnHeader && _dragTarget.Column > -1)
            {
                // Move columns
                var sel = _grid.Selection;
                // Columns are kept as objects so the same columns can be selected again by their
                // new Index after the move.
                var curSelCol1 = sel.Column > -1 ? _grid.Columns[sel.Column] : null;
                var curSelCol2 = sel.Column2 > -1 ? _grid.Columns[sel.Column2] : null;

                var oldPos = (int)_rcInsert.GetValue(Grid.ColumnProperty);
                var dstCol = _dragTarget.Column;
                // Move removes the item at oldPos before inserting it, so every index after oldPos
                // shifts down by one. For example, dragging column 2 to the insert mark before
                // column 5 lands it at index 4.
                if (dstCol > oldPos) dstCol--; // moving to right so adjust by one
                _htDown.Panel.Columns.Move(oldPos, dstCol);

                // The event range carries only the final column index, with row -1.
                _grid.OnDraggedColumn(new CellRangeEventArgs(_htDown.Panel, new CellRange(-1, dstCol)));

                if (curSelCol1 != null && curSelCol2 != null)
                {
                    // Selected rows stay the same; the selected columns follow their objects, so a
                    // selection on moved columns moves with them.
                    _grid.Select(sel.Row, curSelCol1.Index, sel.Row2, curSelCol2.Index, false);
                }
            }
            else if (_htDown.CellType == CellType.RowHeader && _dragTarget.Row > -1)
            {
                // Move rows
                var sel = _grid.Selection;
                var curSelRow1 = sel.Row > -1 ? _grid.Rows[sel.Row] : null;
                var curSelRow2 = sel.Row2 > -1 ? _grid.Rows[sel.Row2] : null;

                // Mirrors the column case, with the source row read from Grid.Row on the insert
                // indicator.
                var oldPos = (int)_rcInsert.GetValue(Grid.RowProperty);
                var dstRow = _dragTarget.Row;
                // Same index shift as for columns: dragging row 1 to the mark before row 4 moves
                // it to index 3.
                if (dstRow > oldPos) dstRow--; // moving down so adjust by one
                _htDown.Panel.Rows.Move(oldPos, dstRow);

                _grid.OnDraggedRow(new CellRangeEventArgs(_htDown.Panel, new CellRange(dstRow, -1)));

                if (curSelRow1 != null && curSelRow2 != null)
                {
                    _grid.Select(curSelRow1.Index, sel.Column, curSelRow2.Index, sel.Column2, false);
                }
            }
        }

        // Handles column sorting
        private void HandleSort()
        {
            // Sorting is refused while an item is being added, an editor is open, or sorting is
            // disabled.
            if (!AllowSortColumn(_htDown))
                return;

            Column col = _grid.Columns[_htDown.Column];
            var sort = ListSortDirection.Ascending;

            var view = _grid.CollectionView;
            var curCols = view.SortDescriptions;
            string propName = col.BoundPropertyName;

            // Columns with no bound property name are not sorted by a click, and no sorting events
            // fire for them.
            if (!string.IsNullOrEmpty(propName))
            {
                // If this property is already sorted ascending, the direction flips to descending;
                // otherwise, including when it is descending, it becomes ascending, so repeated
                // clicks alternate.
                foreach (SortDescription sd in curCols)
                {
                    if (sd.PropertyName == propName && sd.Direction == ListSortDirection.Ascending)
                    {
                        sort = ListSortDirection.Descending;
                        break;
                    }
                }

                // Fire on-column-sorting event
                var ea = new CellRangeEventArgs(_htDown.Panel, _htDown.CellRange);
                // Handlers can cancel before the view changes.
                _grid.OnSortingColumn(ea);
                if (!ea.Cancel)
                {
                    // Column sorting with delay refresh
                    try
                    {
                        // DeferRefresh makes the clear and the add produce a single refresh when
                        // it is disposed.
                        using (view.DeferRefresh())
                        {
                            // Sort descriptions for other columns are always removed, so a plain
                            // click sorts by one column and Ctrl+click leaves the view unsorted.
                            curCols.Clear();
                            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) // ctrl disables sorting by multiple columns
                            {
                                curCols.Add(new SortDescription(propName, sort));
                            }
                        }
                    }
                    catch { }

                    // Fire on-column-sorted event
                    _grid.OnSortedColumn(ea);
                }
            }
        }

        // Resets internal mouse event hanler states
        private void ResetMouseState(MouseEventArgs e)
        {
            // Indicators are removed from _htDown.Panel, so this must run before _htDown is
            // cleared below.
            if (_rcHighlight != null)
            {
                _htDown.Panel.Children.Remove(_rcHighlight);
                _rcHighlight = null;
            }

            if (_rcInsert != null)
            {
                _htDown.Panel.Children.Remove(_rcInsert);
                _rcInsert = null;
            }

            _dblClick = false;
            _cellResize = _dragTarget = CellRange.Empty;
            // _htLast is not cleared, so double-click detection still works across resets.
            _htMove = _htDown = null;

            _tmScroll.Stop();
            // State is cleared before capture is released, so a LostMouseCapture raised by this
            // release finds nothing left to remove.
            _grid.ReleaseMouseCapture();

            if (e != null)
            {
                // With args, the cursor is recomputed for the current hover position; without
                // them, the saved cursor is restored.
                HandleMove(e);
            }
            else
            {
                SetCursor(null);
            }
        }

        // Sets grid cursor and saves/restores previous cursor
        private void SetCursor(Cursor c)
        {
            // restore cursor if requested
            if (c == null)
            {
                // Puts back the cursor saved at the first change; if nothing was saved, the grid
                // cursor is set to null.
                _grid.Cursor = _hasCursor ? _cursor : null;
                _cursor = null;
                _hasCursor = false;
                return;
            }

            // save cursor if we're about to change it
            if (!_hasCursor)
            {
                // Only the first change saves, so going from SizeWE to Hand still restores the
                // grid's own cursor later.
                _cursor = _grid.Cursor;
                _hasCursor = true;
            }

            // change cursor
            _grid.Cursor = c;
        }

        // Gets resizing/dragging delta
        private Point GetMouseDelta(MouseEventArgs e)
        {
            Point pt0 = _htDown.Point;
            // Both points are in the pressed panel's coordinates, so the delta can be compared
            // with _htDown.Point.
            Point pt1 = C1.Util.Util.GetPosition(e, _htDown.Panel);

            return new Point(pt1.X - pt0.X, pt1.Y - pt0.Y);
        }

        // Determines if mouse cursor is on the border for row and column resizing
        private CellRange GetResizeCell(MouseEventArgs e)
        {
            
            // Reset on each call, so no grip is reported unless one of the tests below sets it.
            _cellResize = CellRange.Empty;

            // Check if resizing is allowed and mouse cursor is at the boder position
            // to display ResizeRows/ResizeColumns mouse cursor shape
            HitTestInfo ht = _htDown != null ? _htDown : _grid.HitTest(e);
            // While a press is tracked, the grip is judged from the press hit test, not from the
            // current pointer.
            if (ht.CellType == CellType.ColumnHeader || ht.CellType == CellType.TopLeft)
            {
                Point pt = ht.Point;
                // Within 3 px of a cell's left edge the grip belongs to the previous column (never
                // for column 0); within 3 px of its right edge it belongs to this column. A
                // pointer 2 px right of column 4's left edge resizes column 3.
                if (Math.Abs(pt.X - ht.Rect.X) <= THRESHOLD)
                {
                    if (ht.Column > 0 && AllowResizeColumn(ht, -1))
                        _cellResize.Column = ht.Column - 1;
                }
                else if (Math.Abs(pt.X - ht.Rect.Right) <= THRESHOLD)
                {
                    if (AllowResizeColumn(ht, 0))
                        _cellResize.Column = ht.Column;
                }
            }

            // TopLeft passes both the column test and the row test, so a corner can set both, and
            // the row then takes priority for resizing and the cursor.
            if (ht.CellType == CellType.RowHeader || ht.CellType == CellType.TopLeft)
            {
                Point pt = ht.Point;
                if (Math.Abs(pt.Y - ht.Rect.Y) <= THRESHOLD)
                {
                    if (ht.Row > 0 && AllowResizeRow(ht, -1))
                        _cellResize.Row = ht.Row - 1;
                }
                else if (Math.Abs(ht.Point.Y - ht.Rect.Bottom) <= THRESHOLD)
                {
                    if (AllowResizeRow(ht, 0))
                        _cellResize.Row = ht.Row;
                }
            }

            if (_cellResize.Column > -1)
            {
                // Sizes are read now so the drag can add the mouse delta to the size at the time
                // of the press.
                _szCell.Width = ht.Panel.Columns.GetItemSize(_cellResize.Column, false);
            }
            

            if (_cellResize.Row > -1)
            {
                _szCell.Height = ht.Panel.Rows.GetItemSize(_cellResize.Row, false);
            }

            return _cellResize;
        }

        // Updates drag target cell position
        private CellRange UpdateDragTargetCell(MouseEventArgs e)
        {
            GridPanel panel = _htDown.Panel;
            HitTestInfo ht = panel.HitTest(e);

            switch (ht.CellType)
            {
                case CellType.ColumnHeader:
                    // Update target row/col highlight rectangle position
                    _grid.ScrollIntoView(-1, ht.Column);

                    var oldPos = (int)_rcInsert.GetValue(Grid.ColumnProperty);
                    // oldPos is the source column held in the indicator's Grid.Column, which stays
                    // unchanged during the drag; the destination is clipped at columns that do not
                    // allow dragging.
                    var newPos = GetValidDestination(panel.Columns, oldPos, ht.Column);

                    Rect rcNew = panel.GetCellRect(_htDown.Row, newPos);
                    Point pt = ht.Point;
                    // With the pointer in the right half of the destination cell, the mark goes to
                    // its right edge and the target moves to the next index: over the right half
                    // of column 3, _dragTarget becomes 4, meaning insert before column 4.
                    if (pt.X > rcNew.X + rcNew.Width / 2)
                    {
                        rcNew.X = rcNew.Right - 2;
                        newPos++;
                    }
                    else
                    {
                        rcNew.X = rcNew.X - 2;
                    }

                    // The mark is a 3 px bar that starts 2 px before the chosen edge.
                    rcNew.Width = 3;
                    _rcInsert.Arrange(rcNew);

                    _dragTarget.SetRange(-1, newPos);
                    break;

                case CellType.RowHeader:
                    // Update target row/col highlight rectangle position
                    _grid.ScrollIntoView(ht.Row, -1);

                    oldPos = (int)_rcInsert.GetValue(Grid.RowProperty);
                    newPos = GetValidDestination(panel.Rows, oldPos, ht.Row);

                    // Rows use the same half-cell rule, applied vertically.
                    var rcNew2 = panel.GetCellRect(newPos, _htDown.Column);
                    if (ht.Point.Y > rcNew2.Y + rcNew2.Height / 2)
                    {
                        rcNew2.Y = rcNew2.Bottom - 2;
                        newPos++;
                    }
                    else
                    {
                        rcNew2.Y = rcNew2.Y - 2;
                    }

                    rcNew2.Height = 3;
                    _rcInsert.Arrange(rcNew2);

                    _dragTarget.SetRange(newPos, -1);
                    break;
            }

            // The highlight rectangle is arranged again on each call, over the range built from
            // it.
            CellRange range = new CellRange(_rcHighlight);
            _rcHighlight.Arrange(panel.GetCellRect(range));

            return _dragTarget;
        }

        // Gets valid drag destination index
        private int GetValidDestination(IList items, int src, int dst)
        {
            // Moving forward scans the items after src; a non-draggable item at i+1 stops the
            // target at i. With src 2, dst 6 and item 4 locked, dst becomes 3 and the loop ends.
            for (int i = src; i < dst; i++)
            {
                if (!((RowCol)items[i + 1]).AllowDragging)
                    dst = i;
            }

            // Moving backward mirrors it: with src 6, dst 2 and item 4 locked, the result is 5.
            for (int i = src; i > dst && i > -1; i--)
            {
                if (!((RowCol)items[i - 1]).AllowDragging)
                    dst = i;
            }

            return dst;
        }

        // Creates target row/col highlight rectangle
        private void CreateDragRects(CellRange range)
        {
            GridPanel panel = _htDown.Panel;
            // Two rectangles are made, the highlight first and the insert mark second. Both sit
            // above the cells via ZIndex 1 and carry the source row and column as Grid attached
            // properties, which later supply the move's source index.
            for (int i = 0; i < 2; i++)
            {
                Rectangle rc = new Rectangle();
                rc.SetValue(Panel.ZIndexProperty, 1);
                rc.SetValue(Grid.ColumnProperty, range.Column);
                rc.SetValue(Grid.RowProperty, range.Row);
                if (i == 0)
                {
                    _rcHighlight = rc;
                    rc.Fill = _brHighlight;
                }
                else
                {
                    _rcInsert = rc;
                    rc.Fill = _brInsert;
                }

                panel.Children.Add(rc);
            }
        }

        // Returns true if allows resizing the column
        private bool AllowResizeColumn(HitTestInfo ht, int offset)
        {
            // The grid-level AllowResizing must include columns before the column's own flag is
            // checked; offset -1 checks the column to the left of the grip.
            if (_grid.AllowResizing != AllowResizing.Columns && _grid.AllowResizing != AllowResizing.Both)
                return false;

            return ht.Panel.Columns[ht.Column + offset].AllowResizing;
        }

        // Returns true if allows resizing the row
        private bool AllowResizeRow(HitTestInfo ht, int offset)
        {
            // Same two-level check for rows; offset -1 checks the row above the grip.
            if (_grid.AllowResizing != AllowResizing.Rows && _grid.AllowResizing != AllowResizing.Both)
                return false;

            return ht.Panel.Rows[ht.Row + offset].AllowResizing;
        }

        // Determines if column reordering is allowed
        private bool AllowDragColumn(HitTestInfo ht)
        {
            // Both the grid-level setting and the column's own flag must allow dragging.
            if (_grid.AllowDragging != AllowDragging.Columns && _grid.AllowDragging != AllowDragging.Both)
                return false;

            return _grid.Columns[ht.Column].AllowDragging;
        }

        // Determines if row reordering is allowed
        private bool AllowDragRow(HitTestInfo ht)
        {
            if (_grid.AllowDragging != AllowDragging.Rows && _grid.AllowDragging != AllowDragging.Both)
                return false;

            return _grid.Rows[ht.Row].AllowDragging;
        }

        // Determines if column sorting is allowed
        private bool AllowSortColumn(HitTestInfo ht)
        {
            var view = _grid.CollectionView;

            var evc = view as IEditableCollectionView;
            // No sorting while the view is adding a new item.
            if (evc != null && evc.IsAddingNew)
                return false;

            // Sorting is also blocked when there is no view, the view cannot sort, an editor is
            // open, or sorting is disabled on the grid or on the column.
            return view != null && view.CanSort && _grid.ActiveEditor == null &&
                _grid.AllowSorting && _grid.Columns[ht.Column].AllowSorting;
        }
        #endregion
    }
}
