#region ** imports
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using C1.Util;
#endregion

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// Represents the result of a mouse hit test over a grid panel.
	/// </summary>
	/// <remarks>
	/// <para><see cref="C1.WPF.FlexGrid.HitTestInfo"/> objects are returned by the
	/// <see cref="C1.WPF.FlexGrid.C1FlexGrid.HitTest"/> methods.</para>
	/// <para>The hit test object gives you information on the row and column where the
	/// mouse event occurred.</para>
	/// <para>The row and column indices are -1 if the mouse was not
	/// within the bounds of the cell panels.</para>
	/// See also: <see cref="C1FlexGrid"/>.
	/// </remarks>
	/// <example>
	/// The code below adds a tooltip to the grid showing the content of the cell under the mouse.
	/// <code>
	/// ToolTip _tip = new ToolTip();
	/// void OnGridMouseMove(object sender, MouseEventArgs e) {
	/// 	HitTestInfo ht = _grid.HitTest(e);
	/// 	if (ht.CellType == CellType.Cell && ht.Row > -1 && ht.Column > -1) {
	/// 		object value = _grid.Rows[ht.Row][ht.Column];
	/// 		_tip.Content = string.Format("{0}: {1}", ht.Column, Convert.ToString(value));
	/// 	} else {
	/// 		_tip.Content = null;
	/// 	}
	/// 	_tip.Visibility = _tip.Content == null ? Visibility.Collapsed : Visibility.Visible;
	/// 	_tip.DataContext = e.GetPosition(_grid.Parent as UIElement);
	/// }
	/// </code>
	/// </example>
	public class HitTestInfo {
		C1FlexGrid _grid;
		GridPanel _panel;
		System.Windows.Input.MouseEventArgs _me;
		Point _pt;
		int _row, _col;

		internal HitTestInfo(C1FlexGrid grid, GridPanel panel, System.Windows.Input.MouseEventArgs e, Point point) {
			_grid = grid;

			// identify the panel
			_panel = panel;
			_me = e;
			_row = _col = -1;
			if (_panel == null) {
				// When no panel is given, the element under the mouse is found and its logical
				// parents are walked up until a GridPanel appears; if none does, Row and Column
				// stay -1.
				var fe = _grid.InputHitTest(e.GetPosition(_grid)) as FrameworkElement;
				while (fe != null && _panel == null) {
					_panel = fe as GridPanel;
					fe = fe.Parent as FrameworkElement;
				}
			}

			// use the panel to convert the mouse message to a grid coordinate
			if (_panel != null) {
				_pt = point;
				_pt = e != null ? C1.Util.Util.GetPosition(e, _panel) : point;
				double xFrozen = _panel.Columns.GetFrozenSize();
				double yFrozen = _panel.Rows.GetFrozenSize();
				Point p = _pt;
				Point scrollPt = _panel.ScrollPosition;
				// Point positions inside the frozen area are not scrolled; anywhere else the
				// scroll offset (zero or negative) is undone to get content coordinates.
				if (p.X < 0 || p.X > xFrozen) p.X -= scrollPt.X; // outside the frozen columns
				if (p.Y < 0 || p.Y > yFrozen) p.Y -= scrollPt.Y; // outside the frozen rows
				_row = _panel.Rows.GetItemAt(p.Y);
				_col = _panel.Columns.GetItemAt(p.X);
			}
		}

		/// <summary>
		/// Gets the <see cref="C1.WPF.FlexGrid.CellType"/> identified by the hit test (or None if the mouse was not over the grid).
		/// </summary>
		public CellType CellType {
			get { return _panel == null ? CellType.None : _panel.CellType; }
		}
		/// <summary>
		/// Gets the <see cref="C1.WPF.FlexGrid.GridPanel"/> object identified by the hit test.
		/// </summary>
		public GridPanel Panel {
			get { return _panel; }
		}
		/// <summary>
		/// Gets the pixel coordinates of the mouse position.
		/// </summary>
		public Point Point {
			get { return _pt; }
		}
		/// <summary>
		/// Gets the index of the row identified by the hit test.
		/// </summary>
		public int Row {
			get { return _row; }
		}
		/// <summary>
		/// Gets the index of the column identified by the hit test.
		/// </summary>
		public int Column {
			get { return _col; }
		}
		/// <summary>
		/// Gets the cell range identified by the hit test.
		/// </summary>
		public CellRange CellRange {
			get { return new CellRange(_row, _col); }
		}
		/// <summary>
		/// Gets the bounds of the cell that was hit in the specified panel coordinates.
		/// </summary>
		public Rect Rect {
			get { return _panel != null && _row > -1 && _col > -1
				? _panel.GetCellRect(_row, _col)
				: Rect.Empty; }
		}
		/// <summary>
		/// Gets the mouse event args.
		/// </summary>
		public System.Windows.Input.MouseEventArgs MouseEventArgs {
			get { return _me; }
		}
	}
}
