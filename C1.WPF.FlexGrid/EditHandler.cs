using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using C1.Util;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// Owns the single in-place cell editor of a grid; at most one editor is active, held in
    /// _editor, and _editRange keeps the row being edited until the row changes are committed or
    /// cancelled.
    /// </summary>
    internal class EditHandler
    {
        // ** fields
        C1FlexGrid _grid;
        FrameworkElement _editor;
        /// <summary>
        /// Stays set after the cell editor is closed so that leaving the row can still commit or
        /// cancel the row-level edit; reset to Empty only in CommitRowChanges.
        /// </summary>
        CellRange _editRange;
        /// <summary>
        /// When true, arrow and Home/End/Page keys move inside the editor text; when false they
        /// finish the edit and move the grid selection.
        /// </summary>
        bool _fullEdit;
        /// <summary>
        /// Reset at the start of FinishEditing; if it is non-null after the binding source is
        /// updated, the edit is kept open and FinishEditing returns false.
        /// </summary>
        ValidationErrorEventArgs _validationErrors;

        // ** initialization and disposal
        internal EditHandler(C1FlexGrid grid)
        {
            _grid = grid;
            _editRange = CellRange.Empty;

            // hook up events
            _grid.DoubleClick += new MouseButtonEventHandler(_grid_DoubleClick);
            _grid.KeyDown += new KeyEventHandler(_grid_KeyDown);
            _grid.LostFocus += new RoutedEventHandler(_grid_LostFocus);
            _grid.SelectionChanging += new EventHandler<CellRangeEventArgs>(_grid_SelectionChanging);
        }

        // ** IEditorHost members, called by editable grid

        // start editing given cell
        public bool StartEditing(bool fullEdit, int row, int col)
        {
            // check that we can finish the previous edit
            if (!FinishEditing(false))
                return false;

            // sanity check
            if (!AllowEditing(row, col))
                return false;

            // raise starting event
            var rowAnchor = _grid.Rows[row];
            // Editing a merged cell edits the whole merged range, so the events and the editor use
            // the merged range rather than the single cell.
            var rgPending = _grid.GetMergedRange(_grid.Cells, new CellRange(row, col));
            var e = new CellEditEventArgs(_grid.Cells, rgPending, null, false);
            _grid.OnBeginningEdit(e);
            if (e.Cancel)
                return false;

            // make sure we're editable
            var rgSel = _grid.Selection;
            // Selecting and scrolling can raise SelectionChanging, which may commit the row and
            // change or reorder rows, so editability and the row identity are checked again
            // afterwards.
            if (rgSel.Row != row || rgSel.Column != col)
                _grid.Select(row, col, false); // relative, not absolute
            _grid.ScrollIntoView(row, col);
            // Comparing the Row object detects that a refresh or sort moved a different row to
            // this index; editing would then target the wrong item.
            if (!AllowEditing(row, col) || rowAnchor != _grid.Rows[row])
                return false;

            // put data item in edit mode so user can view the object
            // while editing the cell (required for the label editor)
            var item = _grid.Rows[row].DataItem;
            // Only single cells put the data item in edit mode; merged ranges write through the
            // grid indexer instead of a binding.
            if (item != null && rgPending.IsSingleCell)
            {
                var cv = _grid.CollectionView as IEditableCollectionView;
                if (cv != null && cv.CurrentEditItem != item)
                    cv.EditItem(item);
            }

            // create editor for this cell
            var cf = _grid.GetCellFactory();
            // The factory may return null, meaning the cell has no editor; the method then returns
            // false without raising PrepareCellForEdit.
            _editor = cf.CreateCellEditor(_grid, CellType.Cell, rgPending);
            if (_editor != null)
            {
                // raise prepare event
                e = new CellEditEventArgs(_grid.Cells, rgPending, _editor, false);
                _grid.OnPrepareCellForEdit(e);
                _editor = e.Editor;

                // activate editor(s)
                _editRange = rgPending;
                _fullEdit = fullEdit;
                // The editor is placed in the panel before ActivateEditor focuses it, because
                // focus cannot move to an element that is not yet in the visual tree.
                _grid.Cells.ActivateEditor(_editor, _editRange);
                ActivateEditor();
            }

            // done
            return _editor != null;
        }
        // end edit mode
        public bool FinishEditing(bool cancel)
        {
            // deactivate editors
            _validationErrors = null;
            // Returning true when nothing is being edited lets StartEditing and row commits call
            // this unconditionally.
            if (_editor == null)
                return true;

            // if range is invalid, cancel pending edit
            if (!_grid.IsRangeValid(_editRange))
                cancel = true;

            // raise done event
            var e = new CellEditEventArgs(_grid.Cells, _editRange, _editor, cancel);
            _grid.OnCellEditEnding(e);
            // A handler can force a cancel but cannot undo one already requested by the caller or
            // by an invalid range.
            cancel |= e.Cancel;

            // update data bound to _editor
            if (cancel)
            {
                C1.Util.Util.CancelBindings(_editor);

                // refresh row editors
                if (_grid.IsRangeValid(_editRange))
                    _grid.Rows[e.Row].UpdateErrors();
            }
            // merged range
            else if (!_editRange.IsSingleCell)
            {
                // Merged range: the one edited value is copied into every cell of the range, after
                // converting numeric text to a number.
                var value = C1.Util.Util.GetValueFromBindings(_editor);
                value = _grid.StringToNumber(value);

                foreach (var cr in _editRange.Cells)
                    _grid[cr.Row, cr.Column] = value;
            }
            // no binding or detached (e.g. group rows)
            else if (_grid.Columns[e.Column].Binding == null || _grid.Rows[e.Row].DataItem == null)
            {
                var value = C1.Util.Util.GetValueFromBindings(_editor);
                value = _grid.StringToNumber(value);

                _grid[e.Row, e.Column] = value;
            }
            // use binding
            else
            {
                // cell editors update their binding when the loose focus or
                // if the user presses Enter. Some custom editors may not do
                // that though, so call it explicitly here
                C1.Util.Util.UpdateBindingSource(_editor);
                // A validation error raised while updating the source keeps the editor open; the
                // editor is not cleared and CellEditEnded is not raised.
                if (_validationErrors != null)
                {
                    return false;
                }
                // remove invalid editors
                _grid.Rows[e.Row].UpdateErrors();
            }

            // we're done editing
            _editor = null;
            // Only reached on success or cancel; the editor is released here and the cells redrawn
            // with the new values.
            _grid.Cells.Invalidate(_editRange);

            // update footer aggregates
            if (_grid.IsRangeValid(_editRange))
                _grid.UpdateFooterAggregates(_grid.Columns[e.Column]);

            // raise done event
            _grid.OnCellEditEnded(e);

            // done
            return true;
        }
        // ** active editor

        // get the current edit control
        public FrameworkElement ActiveEditor
        {
            get { return _editor; }
        }

        // verify whether a cell is editable
        public bool AllowEditing(int row, int col)
        {
            // read-only grid?
            if (_grid.IsReadOnly)
                return false;

            // invalid cell
            if (row < 0 || col < 0 || row > _grid.Rows.Count - 1 || col > _grid.Columns.Count - 1)
                return false;

            // read-only cell?
            Column c = _grid.Columns[col];
            Row r = _grid.Rows[row];
            if (c.IsReadOnly || r.IsReadOnly)
                return false;

            // read-only binding?
            var binding = c.Binding;
            if (binding != null)
            {
                // OneWay and OneTime bindings cannot write back, so those cells are treated as
                // read-only; Default and TwoWay are editable.
                if (binding.Mode == System.Windows.Data.BindingMode.OneWay ||
                    binding.Mode == System.Windows.Data.BindingMode.OneTime)
                    return false;
            }

            // this cell can be edited
            return true;
        }

        // activate editor
        void ActivateEditor()
        {
            // Key handlers are attached to the editor itself so navigation keys reach this class
            // before the grid's own handling.
            if (_editor != null)
            {
                // hook to KeyDown and PreviewKeyDown so we can handle navigation keys in the editors
                _editor.KeyDown += new KeyEventHandler(_editor_KeyDown);
                _editor.PreviewKeyDown += new KeyEventHandler(_editor_PreviewKeyDown);
                Validation.AddErrorHandler(_editor, (s, e) => { if (e.Action == ValidationErrorEventAction.Added) _validationErrors = e; });

                // find first child that is focusable
                var focus = C1.Util.Util.GetFirstChildOfType<Control>(_editor);
                if (focus != null)
                {
                    focus.Focus();

                    // select all content if this is a text box
                    var tb = C1.Util.Util.GetFirstChildOfType<TextBox>(_editor);
                    // Selecting all text means the first typed character replaces the old value.
                    if (tb != null)
                        tb.SelectAll();
                }
            }
        }

        #region ** lost editor/row focus
        // commit pending row changes
        bool CommitRowChanges(bool cancel)
        {
            // this can happen if users press Esc on a read-only grid
            if (_grid.IsRangeValid(_editRange))
            {
                // fire event first, to give user a chance to cancel
                CellEditEventArgs e = new CellEditEventArgs(_grid.Cells, _editRange, _editor, cancel);
                // FinishEditing runs before RowEditEnding so a failed cell validation turns into a
                // cancelled row change and the current row is kept.
                if (!FinishEditing(cancel))
                    e.Cancel = true; // keep the current row if the edit can't be finished
                _grid.OnRowEditEnding(e);
                // Returning false leaves _editRange set so the row edit stays pending;
                // SelectionChanging uses this to block the move.
                if (e.Cancel)
                    return false;

                // done with this edit range
                _editRange = CellRange.Empty;

                var cv = _grid.CollectionView as IEditableCollectionView;
                // Cancelling the row reverts the data item only when the view supports CancelEdit;
                // otherwise the changes are committed even on cancel.
                if (cv != null && cv.IsEditingItem)
                    if (cancel && cv.CanCancelEdit)
                        cv.CancelEdit();
                    else
                        cv.CommitEdit();

                // raise grid event
                _grid.OnRowEditEnded(e);
            }

            // finished with this edit(range)
            return true;
        }
        #endregion

        #region ** event handlers
        // grid keys
        void _grid_KeyDown(object sender, KeyEventArgs e)
        {
            // F2/Esc toggle full edit mode
            CellRange rgSel = _grid.Selection;
            switch (e.Key)
            {
                case Key.F2:
                    if (_grid.IsRangeValid(rgSel))
                    {
                        e.Handled = true;
                        StartEditing(true, rgSel.Row, rgSel.Column);
                        return;
                    }
                    break;
                case Key.Escape:
                    if (_grid.IsRangeValid(_editRange))
                    {
                        e.Handled = true;
                        CommitRowChanges(true);
                        return;
                    }
                    break;
                default:
                    // Typing a printable key starts a non-full edit; Ctrl or Alt combinations are
                    // left as shortcuts, while Shift is allowed for capitals.
                    if (WantsInputKey(e))
                    {
                        // type into control to start editing
                        if (ActiveEditor == null
                            && (Keyboard.Modifiers & ~(ModifierKeys.Shift)) == ModifierKeys.None)
                        {
                            _grid.StartEditing(false);
                            var txt = C1.Util.Util.GetFirstChildOfType<TextBox>(_editor);
                            // The key itself is not consumed, so after focusing the text box it
                            // receives the character that started the edit.
                            if (txt != null)
                            {
                                txt.Focus();
                            }
                            // toggle checkboxes
                            else if (e.Key == Key.Space)
                            {
                                // Space on a check box cell toggles it at once; a null
                                // (indeterminate) state becomes checked.
                                var cb = C1.Util.Util.GetFirstChildOfType<CheckBox>(_editor);
                                if (cb != null)
                                    cb.IsChecked = cb.IsChecked.HasValue
                                        ? !cb.IsChecked.Value : true;
                            }
                        }

                        break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Keys that produce cell content: letters, digits, numeric keypad operators, space and the
        /// OEM punctuation keys.
        /// </summary>
        static bool WantsInputKey(KeyEventArgs e)
        {
            // character keys
            if ((e.Key >= Key.A && e.Key <= Key.Z) ||
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                return true;

            // some special keys
            switch (e.Key)
            {
                case Key.Space:
                case Key.Multiply:
                case Key.Add:
                case Key.Subtract:
                case Key.Decimal:
                case Key.Divide:
                    return true;
            }

            // punctuation
            switch (e.Key)
            {
                case Key.Oem1:
                case Key.OemPlus:
                case Key.OemComma:
                case Key.OemMinus:
                case Key.OemPeriod:
                case Key.Oem2:
                case Key.Oem4:
                case Key.Oem5:
                case Key.Oem6:
                case Key.Oem7:
                    return true;
            }

            // nope
            return false;
        }
        // start editor when user double-clicks the mouse
        void _grid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var ht = _grid.HitTest(e);
            if (ht.CellType == CellType.Cell)
            {
                CellRange rgSel = _grid.Selection;
                CellRange rg = ht.CellRange;
                // Only a double-click on the already selected cell starts editing; other
                // double-clicks just change the selection.
                if (rg.Row == rgSel.Row && ht.CellRange.Column == rgSel.Column)
                {
                    e.Handled = true;
                    StartEditing(true, rgSel.Row, rgSel.Column);
                }
            }
        }

        // lose focus --
        void _grid_LostFocus(object sender, RoutedEventArgs e)
        {
            // don't lose focus if I'm still somewhere in the grid
            if (C1.Util.Util.ContainsFocus(_grid))
                return;

            // commit row changes when grid loses focus
            if (_grid.IsRangeValid(_editRange))
                CommitRowChanges(false);
        }

        // commit row changes when user changes rows
        void _grid_SelectionChanging(object sender, CellRangeEventArgs e)
        {
            // commit row changes before changing rows
            if (_grid.IsRangeValid(_editRange) && _editRange.Row != e.Row)
            {
                // Cancelling the selection change keeps the user on a row whose changes cannot be
                // committed.
                if (!CommitRowChanges(false))
                {
                    e.Cancel = true;
                    return;
                }
            }
            // finish editing so cell content is updated
            else if (_editor != null)
            {
                // Moving within the same row closes the cell editor but leaves the row edit
                // pending.
                FinishEditing(false);
            }
        }
        #endregion

        #region ** editor event handlers
        // editor keys
        void _editor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // stop editing with navigation keys
                case Key.Tab:
                case Key.Enter:
                    // Tab and Enter are passed on to the grid only after a successful finish, so
                    // navigation never leaves an uncommitted cell.
                    if (FinishEditing(false))
                    {
                        _grid.Focus();
                        _grid.HandleKeyDown(e);
                    }
                    else
                    {
                        e.Handled = true;
                    }
                    break;

                // toggle full edit with F2
                case Key.F2:
                    e.Handled = true;
                    _fullEdit = !_fullEdit;
                    break;

                // cancel edit with Esc
                case Key.Escape:
                    e.Handled = true;
                    if (FinishEditing(true))
                        _grid.Focus();
                    break;

                // navigation keys
                case Key.Home:
                case Key.End:
                case Key.Prior:
                case Key.Next:
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    // if not in full edit mode, navigation keys cross cell boundaries
                    if (!_fullEdit)
                    {
                        if (FinishEditing(false))
                        {
                            _grid.Focus();
                            _grid.HandleKeyDown(e);
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                    // Navigation keys are always consumed here; in full edit mode the editor has
                    // already used them during the preview phase.
                    e.Handled = true;
                    break;
            }
        }
        // handle navigation keys in editors before then, so left/right/home/end don't edit text
        void _editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Home:
                case Key.End:
                case Key.Prior:
                case Key.Next:
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    // Runs in the preview phase so the text box never moves its caret; focus
                    // returns to the grid first so the key is handled there. A failed finish is
                    // not checked here.
                    if (!_fullEdit)
                    {
                        _grid.Focus();
                        FinishEditing(false);
                        _grid.HandleKeyDown(e);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion
    }
}
