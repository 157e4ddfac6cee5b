/*
 * Turns key presses on the grid into selection moves, group row expand and collapse, select-all,
 * and clipboard copy and paste. The constructor subscribes to the grid's KeyDown event, which
 * forwards to HandleKeyDown. That method reads the current selection and the Shift and Control
 * modifiers, picks an action for the key, and sets Handled when it acts. Selection moves pass
 * through the MoveSelection overloads, which turn a KeyAction into row and column moves and hand
 * them to the grid's SelectionHandler. Copy and Paste act only when the grid's clipboard mode for
 * that direction is not None.
 */
#region ** imports
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System;
#endregion

namespace C1.WPF.FlexGrid {
	internal class KeyboardHandler {
		C1FlexGrid _grid;

		// ** ctor
		internal KeyboardHandler(C1FlexGrid grid) {
			_grid = grid;
			// HandleKeyDown is also internal, so key events can be passed in directly as well as
			// through this subscription.
			_grid.KeyDown += _grid_KeyDown;
		}

		// ** implementation
		void _grid_KeyDown(object sender, KeyEventArgs e) {
			HandleKeyDown(e);
		}
		internal void HandleKeyDown(KeyEventArgs e) {
			var sel = _grid.Selection;
			// Keys are ignored when there is no valid selection or when another handler already
			// handled the event.
			if (_grid.IsRangeValid(sel) && !e.Handled) {
				bool extend = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;	// allow selection with extend
				bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
				// gr is null unless the selected row is a GroupRow, and only the Left and Right
				// keys use it.
				var gr = _grid.Rows[sel.Row] as GroupRow;
				switch (e.Key) {
					case Key.Left:
						// Left collapses an expanded group row only when the selection is at the
						// first visible column; otherwise it moves the selection.
						if (gr != null && !gr.IsCollapsed && sel.LeftColumn <= _grid.Columns.FirstVisibleIndex) { // collapse
							gr.IsCollapsed = true;
						} else {
							if (control) {	// first column
								MoveSelection(SelMove.None, SelMove.Home, extend, 0);
							} else {
								MoveSelection(SelMove.None, SelMove.Previous, extend, 0);
							}
						}
						e.Handled = true;
						break;
					case Key.Right:
						// Right mirrors Left: at the first visible column it expands a collapsed
						// group row; otherwise Control jumps to the last column.
						if (gr != null && gr.IsCollapsed && sel.LeftColumn <= _grid.Columns.FirstVisibleIndex) { // expand
							gr.IsCollapsed = false;
						} else if (control) { // last column
							MoveSelection(SelMove.None, SelMove.End, extend, 0);
						} else {
							MoveSelection(SelMove.None, SelMove.Next, extend, 0);
						}
						e.Handled = true;
						break;
					case Key.Up:
						if (control) { // first row
							MoveSelection(SelMove.Home, SelMove.None, extend, 0);
						} else {
							MoveSelection(SelMove.Previous, SelMove.None, extend, 0);
						}
						e.Handled = true;
						break;
					case Key.Down:
						if (control) { // last row
							MoveSelection(SelMove.End, SelMove.None, extend, 0);
						} else {
							MoveSelection(SelMove.Next, SelMove.None, extend, 0);
						}
						e.Handled = true;
						break;
					case Key.PageUp:
						// The page size is the vertical scroll bar's LargeChange, so one page move
						// matches one large scroll step.
						MoveSelection(SelMove.PreviousPage, SelMove.None, extend, _grid.ScrollBarVertical.LargeChange);
						e.Handled = true;
						break;
					case Key.PageDown:
						MoveSelection(SelMove.NextPage, SelMove.None, extend, _grid.ScrollBarVertical.LargeChange);
						e.Handled = true;
						break;
					case Key.Home:
						MoveSelection(SelMove.None, SelMove.Home, extend, 0);
						e.Handled = true;
						break;
					case Key.End:
						MoveSelection(SelMove.None, SelMove.End, extend, 0);
						e.Handled = true;
						break;
					case Key.Enter:
						if (_grid.KeyActionEnter != KeyAction.None) {
							// The MoveDown fallback never applies here because the enclosing check
							// already rules out None.
							MoveSelection(_grid.KeyActionEnter == KeyAction.None ? KeyAction.MoveDown : _grid.KeyActionEnter);
							e.Handled = true;
						}
						break;
					case Key.Tab:
						if (_grid.KeyActionTab != KeyAction.None) {
							MoveSelection(_grid.KeyActionTab);
							e.Handled = true;

							// moving out
							if (_grid.KeyActionTab == KeyAction.MoveAcrossOut && _grid.Selection.Contains(sel)) {
								e.Handled = false;
							}
						}
						break;
					case Key.A:
						if (control) {
							_grid.SelectAll();
							e.Handled = true;
						}
						break;
					// Control+Insert, Control+C and Control+X all copy, and Shift+Insert pastes.
					case Key.Insert:
					case Key.C:
					case Key.X:
						if (control) {
							Copy(e);
						} else if (extend && e.Key == Key.Insert) {
							Paste(e);
						}
						break;
					case Key.V:
						if (control) {
							Paste(e);
						}
						break;
					// Control+Delete goes through the same Copy path as Control+C.
					case Key.Delete:
						if (control) {
							Copy(e);
						}
						break;
				}
			}
		}
		void Copy(KeyEventArgs e) {
			if (_grid.ClipboardCopyMode != ClipboardMode.None) {
				_grid.Copy();
				e.Handled = true;
			}
		}
		void Paste(KeyEventArgs e) {
			if (_grid.ClipboardPasteMode != ClipboardMode.None) {
				_grid.Paste();
				e.Handled = true;
			}
		}
		/// <summary>
		/// KeyAction values other than MoveAcross, MoveAcrossOut and MoveDown match no case, so
		/// nothing moves.
		/// </summary>
		void MoveSelection(KeyAction action) {
			switch (action) {
				case KeyAction.MoveAcross:
				case KeyAction.MoveAcrossOut:
					// Shift reverses the Tab or Enter direction instead of extending the
					// selection.
					if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
						MoveSelection(SelMove.PreviousCell, SelMove.None, false, 0);
					} else {
						MoveSelection(SelMove.NextCell, SelMove.None, false, 0);
					}
					break;
				case KeyAction.MoveDown:
					MoveSelection(SelMove.Next, SelMove.None, false, 0);
					break;
			}
		}
		// ** level 2 implementation
		void MoveSelection(SelMove rowMove, SelMove colMove, bool extend, double pageSize) {
			// pageSize is nonzero only for PageUp and PageDown; every other caller passes 0.
			_grid.SelectionHandler.MoveSelection(rowMove, colMove, extend, pageSize);
		}
	}
}
