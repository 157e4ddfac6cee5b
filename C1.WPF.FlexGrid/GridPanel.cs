#region ** imports

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Collections.Specialized;
using System.Collections.Generic;
using System;
#endregion

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// Base class for all panels displayed in the <see cref="C1FlexGrid"/> control.
	/// </summary>
	public class GridPanel : System.Windows.Controls.Panel {
		C1FlexGrid _grid;
		RowCollection _rows;
		ColumnCollection _cols;
		CellRange _viewRange;
		CellType _cellType;
		Point _scrollPos;
		/// <summary>
		/// _cells maps each displayed range to its element; _showCells and _removeCells are scratch
		/// collections reused on every arrange and invalidate to avoid allocations.
		/// </summary>
		CellRangeDictionary _cells;
		CellRangeDictionary _showCells;
		List<CellRange> _removeCells;

		// ** ctor
		internal GridPanel(C1FlexGrid grid, CellType cellType, int rowHeight, int colWidth) {
			_grid = grid;
			_cellType = cellType;
			_cells = new CellRangeDictionary();
			_showCells = new CellRangeDictionary();
			_removeCells = new List<CellRange>();
			_viewRange = CellRange.Empty;
			// The Rows and Columns setters clear _cells, so _cells must be created before these
			// assignments.
			this.Rows      = new RowCollection(this, rowHeight);
			this.Columns   = new ColumnCollection(this, colWidth);

			// don't stretch children (especially merged cells)
			this.HorizontalAlignment = HorizontalAlignment.Left;
			this.VerticalAlignment   = VerticalAlignment.Top;
		}

		/// <summary>
		/// Gets a reference to the <see cref="C1.WPF.FlexGrid.C1FlexGrid"/> object that owns this <see cref="C1.WPF.FlexGrid.GridPanel"/>.
		/// </summary>
		public C1FlexGrid Grid {
			get { return _grid;  }
		}
		/// <summary>
		/// Gets the collection of rows displayed in this panel.
		/// </summary>
		public RowCollection Rows {
			get { return _rows; }
			// Swapping the collection moves the change subscription and drops every cached cell
			// element, so the next arrange rebuilds them from scratch.
			set {
				if (_rows != null) {
					_rows.CollectionChanged -= new NotifyCollectionChangedEventHandler(_rowsCols_CollectionChanged);
				}
				_rows = value;
				if (_rows != null) {
					_rows.CollectionChanged += new NotifyCollectionChangedEventHandler(_rowsCols_CollectionChanged);
				}

				// update layout
				_cells.Clear();
				Children.Clear();
			}
		}
		/// <summary>
		/// Gets the collection of columns displayed in this panel.
		/// </summary>
		public ColumnCollection Columns {
			get { return _cols; }
			set {
				if (_cols != null) {
					_cols.CollectionChanged -= new NotifyCollectionChangedEventHandler(_rowsCols_CollectionChanged);
				}
				_cols = value;
				if (_cols != null) {
					_cols.CollectionChanged += new NotifyCollectionChangedEventHandler(_rowsCols_CollectionChanged);
				}

				// update layout
				_cells.Clear();
				Children.Clear();
			}
		}
		/// <summary>
		/// Gets the <see cref="C1.WPF.FlexGrid.CellType"/> displayed in this panel.
		/// </summary>
		public CellType CellType {
			get { return _cellType; }
		}
		/// <summary>
		/// Returns a <see cref="C1.WPF.FlexGrid.HitTestInfo"/> object containing information
		/// about a mouse event on a <see cref="C1.WPF.FlexGrid.GridPanel"/>.
		/// </summary>
		/// <param name="e">Mouse event args returned by the mouse event.</param>
		/// <returns>
		///     <see cref="C1.WPF.FlexGrid.HitTestInfo"/> containing information about
		///     the location where the mouse event occured.
		/// </returns>
		public HitTestInfo HitTest(MouseEventArgs e) {
			return new HitTestInfo(_grid, this, e, new Point());
		}
		/// <summary>
		/// Returns -1 when no cell contributes a width, for example when every row has zero height
		/// or no element of this column is cached.
		/// </summary>
		internal double AutoSizeColumn(int col, double extra, bool allCells) {
			double width = -1;
			if (allCells) { // used for explicit AutoSize
				for (int r = 0; r < Rows.Count; r++) {
					double height = Rows[r].ActualHeight;
					if (height > 0) {
						// A merged range spanning several rows is measured against the combined
						// row height, so wrapped content gets the same height it has on screen.
						CellRange rng = _grid.GetMergedRange(this, new CellRange(r, col));
						if (rng.RowSpan > 1) {
							height = 0;
							for (int i = rng.Row; i <= rng.Row2; i++) {
								height += Rows[i].ActualHeight;
							}
						}
						var size = MeasureCell(r, col, double.PositiveInfinity, height);
						// Merged width is split evenly across the spanned columns; a 300-pixel
						// cell over 3 columns asks for 100 plus extra per column.
						width = Math.Max(width, size.Width / rng.ColumnSpan + extra);
					}
				}
			} else { // row edit or autosize on double click on a splitter
				// Only elements already created for the visible area are measured here, which is
				// cheaper but ignores rows scrolled out of view.
				foreach (CellRange rng in _cells.Keys) {
					if (rng.Column == col) {
						var cell = _cells[rng];
						if (cell != null) {
							var size = GetDesiredSize(cell, new Size(double.PositiveInfinity, cell.MaxHeight));
							width = Math.Max(width, size.Width / rng.ColumnSpan + extra);
						}
					}
				}
			}
			return width;
		}
		/// <summary>
		/// Mirror of AutoSizeColumn with rows and columns swapped; returns -1 when nothing was
		/// measured.
		/// </summary>
		internal double AutoSizeRow(int row, double extra, bool allCells) {
			double height = -1;
			if (allCells) { // used for explicit AutoSize
				for (int c = 0; c < Columns.Count; c++) {
					double width = Columns[c].ActualWidth;
					if (width > 0) {
						CellRange rng = _grid.GetMergedRange(this, new CellRange(row, c));
						if (rng.ColumnSpan > 1) {
							width = 0;
							for (int i = rng.Column; i <= rng.Column2; i++) {
								width += Columns[i].ActualWidth;
							}
						}
						var size = MeasureCell(row, c, width, double.PositiveInfinity);
						// Merged height is split evenly across the spanned rows; 60 pixels over 2
						// rows asks for 30 plus extra per row.
						height = Math.Max(height, size.Height / rng.RowSpan + extra);
					}
				}
			} else { // row edit or autosize on double click on a splitter
				foreach (CellRange rng in _cells.Keys) {
					if (rng.Row == row) {
						var cell = _cells[rng];
						if (cell != null) {
							var size = GetDesiredSize(cell, new Size(cell.MaxWidth, double.PositiveInfinity));
							height = Math.Max(height, size.Height / rng.RowSpan + extra);
						}
					}
				}
			}
			return height;
		}
		/// <summary>
		/// Gets a Rect object that represents a range of cells.
		///  </summary>
		/// <param name="range">
		///     <see cref="C1.WPF.FlexGrid.CellRange"/> in the grid.
		/// </param>
		/// <returns>Rectangle with the <see cref="C1.WPF.FlexGrid.CellRange"/> position and size.</returns>
		public Rect GetCellRect(CellRange range) {
			return GetCellRect(range, false, true);
		}
		/// <summary>
		/// Gets a Rect object that represents a cell in the grid (including headers).
		/// </summary>
		/// <param name="row">Index of a row in the grid, or index of a row header if the grid has row headers.</param>
		/// <param name="col">Index of a column in the grid, or index of a column header if the grid has column headers.</param>
		/// <returns>Rectangle with the cell position and size.</returns>
		public Rect GetCellRect(int row, int col) {
			return GetCellRect(row, col, false, true);
		}
		/// <summary>
		/// Gets the element displayed in a <see cref="C1.WPF.FlexGrid.CellRange"/>.
		/// </summary>
		/// <param name="range"><see cref="C1.WPF.FlexGrid.CellRange"/> to test.</param>
		/// <returns>The element or null if no element is available.</returns>
		public FrameworkElement GetCellElement(CellRange range) {
			FrameworkElement cell = null;
			_cells.TryGetValue(range, out cell);
			return cell;
		}

		// ** public methods

		/// <summary>
		/// Gets or sets the value in the cell at the given position.
		/// </summary>
		/// <param name="row">Index of a row in the grid, or index of a row header if the grid has row headers.</param>
		/// <param name="col">Index of a column in the grid, or index of a column header if the grid has column headers.</param>
		public object this[int row, Column col] {
			get { return Rows[row][col]; }
			set {
				Rows[row][col] = value;
				// Header panels have their cached elements dropped here so they show the new
				// value; the Cell panel is not invalidated by this setter.
				if (this.CellType != CellType.Cell) {
					Invalidate(new CellRange(row, col.Index));
				}
			}
		}
		/// <summary>
		/// Gets or sets the value in the cell at the given position.
		/// </summary>
		/// <param name="row">Index of a row in the grid, or index of a row header if the grid has row headers.</param>
		/// <param name="col">Index of a column in the grid, or index of a column header if the grid has column headers.</param>
		public object this[int row, int col] {
			get { return this[row, Columns[col]]; }
			set { this[row, Columns[col]] = value; }
		}
		/// <summary>
		/// Gets or sets the value in the cell at the given position.
		/// </summary>
		/// <param name="row">Index of a row in the grid, or index of a row header if the grid has row headers.</param>
		/// <param name="colName">Name of the column in the grid, or name of the column header if the grid has column headers.</param>
		/// <remarks>
		/// If the panel contains more than one column with the same header, the first column
		/// will be returned.
		/// </remarks>
		public object this[int row, string colName] {
			get { return this[row, Columns[colName]]; }
			set { this[row, Columns[colName]] = value; }
		}
		/// <summary>
		/// Invalidates the content of the panel (merged results).
		/// </summary>
		public void Invalidate() {
			Invalidate(CellRange.Empty);
		}
		/// <summary>
		/// Invalidates the content of the panel in the given range (merged results).
		/// </summary>
		/// <param name="range">Range to invalidate.</param>
		public void Invalidate(CellRange range) {
			// An empty range means the whole panel, so it is never skipped.
			if (range.IsValid) {
				// A range in a frozen row or column is still processed even when it lies outside
				// the scrolled view range.
				if (!ViewRange.Intersects(range) && !Columns.IsFrozen(range.LeftColumn) && !Rows.IsFrozen(range.TopRow)) { // ignore invalidations outside the viewing area
					return;
				}
			}

			// invalidate cells cached in the panel
			_removeCells.Clear();
			foreach (CellRange rng in _cells.Keys) {
				if (!range.IsValid || rng.Intersects(range)) {
					_removeCells.Add(rng);
				}
			}
			// Removal happens in a second loop because _cells cannot be modified while its keys
			// are being enumerated.
			foreach(CellRange rng in _removeCells) {
				RemoveCell(rng);
			}
			// do a layout update if we didn't clear any cells
			if (_removeCells.Count == 0) { // if we removed some cells, will update layout in ArrangeCells
				InvalidateArrange();
				UpdateViewRange();
			}
		}
		// ** implementation

		// measure cell content using a temporary element
		Size MeasureCell(int row, int col, double colWidth, double rowHeight) {
			var factory	= _grid.GetCellFactory();
			var cell = factory.CreateCell(_grid, this.CellType, new CellRange(row, col));  
			Children.Add(cell);
			cell.Measure(new Size(colWidth, rowHeight));
			var size = cell.DesiredSize;
			Children.Remove(cell);
			factory.DisposeCell(_grid, this.CellType, cell);
			return size;
		}
		// ** level 1 implementation

		internal CellRange ViewRange {
			get { return _viewRange; }
		}
		internal Point ScrollPosition {
			get { return _scrollPos; }
			set {
				// Scroll offsets are zero or negative; a positive value would push content past
				// the top-left corner, so it is clamped to 0.
				if (value.X > 0) value.X = 0;
				if (value.Y > 0) value.Y = 0;
				if (value != _scrollPos) { // update layout if scroll position changed
					_scrollPos = value;
					InvalidateArrange();
					UpdateViewRange();
				}
			}
		}
		internal bool UpdateViewRange() {
			var oldViewRange = _viewRange;
			_viewRange = GetViewRange(this.ScrollPosition);

			// arrange cells if viewing range changed
			if (_viewRange != oldViewRange) {
				InvalidateArrange();
				return true;
			}
			return false;
		}
		/// <summary>
		/// The scrollable range starts after the frozen rows and columns. If the frozen area fills
		/// the whole panel, the range is left at (Rows.Frozen, Columns.Frozen).
		/// </summary>
		internal CellRange GetViewRange(Point scrollPosition) {
			Size s = DesiredSize;
			double xFrozen = Columns.GetFrozenSize();
			double yFrozen = Rows.GetFrozenSize();
			var rng = new CellRange(Rows.Frozen, Columns.Frozen);
			if (yFrozen < s.Height) {
				rng.Row = Rows.GetItemAt(yFrozen - scrollPosition.Y);
				// The last pixel is at size - 1 and the result is clamped to Count - 1, because
				// the lookup can go past the last item when the content is shorter than the panel.
				rng.Row2 = Math.Min(Rows.GetItemAt(s.Height - scrollPosition.Y - 1), Rows.Count - 1);
			}
			if (xFrozen < s.Width) {
				rng.Column = Columns.GetItemAt(xFrozen - scrollPosition.X);
				rng.Column2 = Math.Min(Columns.GetItemAt(s.Width - scrollPosition.X - 1), Columns.Count - 1);
			}
			return rng;
		}
		internal Rect GetCellRect(CellRange range, bool clipToView, bool honorGroups) {
			Rect r = GetCellRect(range.TopRow, range.LeftColumn, clipToView, honorGroups);
			if (!range.IsSingleCell) {
				Rect rBottomRight = GetCellRect(range.BottomRow, range.RightColumn, clipToView, honorGroups);
				r.Union(rBottomRight);
			}
			return r;
		}
		internal Rect GetCellRect(int row, int col, bool clipToView, bool honorGroups) {
			// Negative indices are clamped to 0, while indices past the end return Rect.Empty.
			if (col < 0) col = 0;
			if (row < 0) row = 0;
			if (row >= Rows.Count || col >= Columns.Count) return Rect.Empty;
			double scrollX = Columns.IsFrozen(col) ? 0 : this._scrollPos.X;
			double scrollY = Rows.IsFrozen(row) ? 0 : this._scrollPos.Y;
			// Frozen group headers in a flat (non-hierarchical) Cell panel ignore horizontal
			// scrolling so their captions stay in view.
			if (honorGroups && CellType == CellType.Cell && Rows[row] is GroupRow && Grid.AreRowGroupHeadersFrozen && Grid.GetChildItemsPropertyInfo() == null) {
				scrollX = 0;
			}
			var rc = new Rect(_cols.GetItemPosition(col) + scrollX, _rows.GetItemPosition(row) + scrollY, 
				_cols.GetItemSize(col), _rows.GetItemSize(row));
			if (clipToView) {
				if (!Rows.IsFrozen(row)) {
					double frozenHeight = Rows.GetFrozenSize();
					// Cells partly hidden under frozen rows are trimmed to start at the frozen
					// edge, with height kept at zero or more.
					if (rc.Y < frozenHeight) {
						double bottom = rc.Bottom;
						rc.Y = frozenHeight;
						rc.Height = Math.Max(0, bottom - rc.Y);
					}
				}
				if (!Columns.IsFrozen(col)) {
					double frozenWidth = Columns.GetFrozenSize();
					if (rc.X < frozenWidth) {
						double right = rc.Right;
						rc.X = frozenWidth;
						rc.Width = Math.Max(0, right - rc.X);
					}
				}
			}
			return rc;
		}

		// ** support for child (hierarchical) and 'top level' rows

		internal double Indent {
			get { return _cols.Indent; }
			set { _cols.Indent = value; }
		}

		// ** level 3 stuff: activate editor

		internal void ActivateEditor(FrameworkElement editor, CellRange rng) {
			// The editor takes the place of the whole merged range, so the element cached under
			// that range key has to go first.
			rng = _grid.GetMergedRange(this, rng);
			RemoveCell(rng);
			AddCell(editor, rng);
			// A synchronous layout pass positions the editor at once instead of on the next layout
			// pass.
			UpdateLayout();
		}

		// ** event handlers

		void _rowsCols_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			InvalidateMeasure();
			Invalidate();
			UpdateViewRange();
		}

		// ** overrides

		// provides the behavior for the Measure pass, one of the two passes used to
		// position child elements. (From MSDN: Arrange and Layout, Layout Protocol: 
		// Measure and Arrange Pass)] 
		protected override Size MeasureOverride(Size availableSize) {
			return new Size(_cols.GetTotalSize(), _rows.GetTotalSize());
		}
		// provides the behavior for the Arrange pass, one of the two passes used to
		// position child elements. (From MSDN: Arrange and Layout, Layout Protocol: 
		// Measure and Arrange Pass)]
		protected override Size ArrangeOverride(Size finalSize) {
			// Arrange follows a fixed order: compute the visible ranges, recycle elements that
			// left the view, create the missing ones, then position every element.
			UpdateViewRange();
			_showCells.Clear();

			// get range of visible cells
			bool frozenGroups = _grid != null && _grid.AreRowGroupHeadersFrozen;
			foreach (int r in _rows.EnumerateVisibleElements(_viewRange.TopRow, _viewRange.BottomRow)) {
				// With frozen group headers, group rows always include column 0 so the header
				// element exists even when scrolled horizontally.
				int c1 = frozenGroups && _rows[r] is GroupRow ? 0 : _viewRange.LeftColumn;
				foreach (int c in _cols.EnumerateVisibleElements(c1, _viewRange.RightColumn)) {
					var rng = _grid.GetMergedRange(this, new CellRange(r, c));
					_showCells[rng] = null;
				}
			}
			// The active editor's range is kept visible even when scrolled out, so editing isn't
			// lost by recycling.
			if (this.CellType == CellType.Cell && _grid != null &&_grid.ActiveEditor != null) {
				var rng = new CellRange(_grid.ActiveEditor);
				_showCells[rng] = null;
			}

			// remove cells that are not supposed to be visible
			_removeCells.Clear();
			foreach (var rng in _cells.Keys) {
				if (!_showCells.ContainsKey(rng)) {
					_removeCells.Add(rng);
				}
			}
			foreach (var rng in _removeCells) {
				RemoveCell(rng);
			}

			// show cells that are in the showCells dictionary but not in the cells dictionary
			foreach (var rng in _showCells.Keys) {
				if (!_cells.ContainsKey(rng)) {
					CreateCell(rng);
				}
			}

			// update cell positions and sizes
			foreach (UIElement cell in _cells.Values) {
				CellRange rng = new CellRange(cell);
				// Elements can refer to rows or columns that were removed after the element was
				// created; they are hidden instead of arranged.
				if (rng.Row < 0 || rng.Row >= Rows.Count || rng.Column < 0 || rng.Column >= Columns.Count) {
					cell.Visibility = Visibility.Collapsed; // might be OOR
					continue;
				}

				// arrange content
				Rect rc = GetCellRect(rng);
				var fe = cell as FrameworkElement;
				if (fe != null) {
					// The element is capped to its cell rectangle; GetDesiredSize lifts this cap
					// temporarily when auto-sizing.
					fe.MaxWidth = rc.Width;
					fe.MaxHeight = rc.Height;
				}

				// clip against 'frozen' areas
				if (Rows.Frozen > 0 || Columns.Frozen > 0) {
					cell.Clip = null;
					// Cells in both a frozen row and a frozen column never need clipping.
					if (!Columns.IsFrozen(rng.Column) || !Rows.IsFrozen(rng.Row)) {
						var rectClip = new Rect(0, 0, rc.Width, rc.Height);

						// clip against 'frozen' areas
						if (!Columns.IsFrozen(rng.Column)) {
							double fFrozen = Columns.GetFrozenSize();
							if (fFrozen > 0 && rc.X < fFrozen) {
								// The part of a scrolled cell under the frozen columns is cut off;
								// a cell at X=20 with 50 pixels frozen hides its first 30 pixels.
								rectClip.X = fFrozen - rc.X;
							}
						}
						if (!Rows.IsFrozen(rng.Row)) {
							double fFixed = Rows.GetFrozenSize();
							if (fFixed > 0 && rc.Y < fFixed) {
								rectClip.Y = fFixed - rc.Y;
							}
						}

						// clip different panels
						if (rectClip.X > 0 || rectClip.Y > 0) {
							cell.Clip = new RectangleGeometry() { Rect = rectClip };
						}
					}
				}
				cell.Measure(new Size(rc.Width, rc.Height));
				cell.Arrange(rc);
			}
			// done
			return new Size(_cols.GetTotalSize(), _rows.GetTotalSize());
		}
		/// <summary>
		/// The Max limits set during arrange are lifted to measure the natural size, then restored
		/// in every case.
		/// </summary>
		static Size GetDesiredSize(FrameworkElement cell, Size maxSize) {
			double w = cell.MaxWidth;
			double h = cell.MaxHeight;
			cell.MaxWidth = cell.MaxHeight = double.PositiveInfinity;
			cell.Measure(maxSize);
			var size = cell.DesiredSize;
			cell.MaxWidth = w;
			cell.MaxHeight = h;
			return size;
		}
		void CreateCell(CellRange range) {
			if (!_cells.ContainsKey(range)) {
				var cell = _grid.CreateCell(this, range);
				AddCell(cell, range);
			}
		}
		void AddCell(FrameworkElement cell, CellRange range) {
			cell.SetValue(System.Windows.Controls.Grid.RowProperty, range.TopRow);
			cell.SetValue(System.Windows.Controls.Grid.ColumnProperty, range.LeftColumn);
			// Math.Abs protects against negative spans from ranges given in reverse order.
			cell.SetValue(System.Windows.Controls.Grid.RowSpanProperty, Math.Abs(range.RowSpan));
			cell.SetValue(System.Windows.Controls.Grid.ColumnSpanProperty, Math.Abs(range.ColumnSpan));
			Children.Add(cell);
			_cells[range] = cell;
		}
		void RemoveCell(CellRange range) {
			FrameworkElement fe;
			if (_cells.TryGetValue(range, out fe)) {
				_cells.Remove(range);
				Children.Remove(fe);
				_grid.DisposeCell(this, fe);
			}
		}

	}
}
