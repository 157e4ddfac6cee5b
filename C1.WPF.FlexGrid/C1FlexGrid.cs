/*
 * Builds a grid control out of six GridPanel objects and two scroll bars, which it hosts as its
 * own visual and logical children and lays out by hand in MeasureOverride and ArrangeOverride. The
 * data-cell panel owns the Rows and Columns collections, and the header, footer and corner panels
 * share those axis collections or each other's, so one column object serves the data cells, the
 * column headers and the footers at once. The scroll offset is kept in one field and pushed to the
 * panels and scroll bars, with a flag that stops the scroll bars' change events from feeding back
 * into it. Selection, editing, keys, cell creation and merging go to handler and factory objects,
 * and most look and behaviour properties redraw every panel when they change.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// A virtualised data grid. It lays out six panels (data cells, column headers, row headers,
	/// top-left corner, column footers and bottom-left corner) with two scroll bars, and hands
	/// mouse, keyboard, editing, selection, merging and cell creation to its handlers.
	/// </summary>
	/// <remarks>
	/// Fill it from data through <see cref="ItemsSource"/>, or unbound: add <see cref="Row"/>
	/// and <see cref="Column"/> objects to <see cref="Rows"/> and <see cref="Columns"/> and set
	/// values with the indexer grid[row, col].
	/// </remarks>
	public partial class C1FlexGrid : Control {
		#region ** fields

		/// <summary>
		/// Each panel is a GridPanel of one CellType; _cells is the data area, and the constructor
		/// wires the other panels to its axes or to each other's.
		/// </summary>
		GridPanel _cells, _colHdr, _rowHdr, _topLeft, _colFtr, _botLeft;
		/// <summary>
		/// The same six panels in one array, so Invalidate and OnLayoutChanged can reach every
		/// panel in one loop; the scroll bars are not in it.
		/// </summary>
		GridPanel[] _panels;
		ScrollBar _sbV, _sbH;
		/// <summary>
		/// All eight hosted children, in the order GetVisualChild returns them; later visuals draw
		/// over earlier ones, so the scroll bars draw above the panels.
		/// </summary>
		UIElement[] _children;
		/// <summary>
		/// Selection outline, created by UpdateMarquee the first time the selection is valid and
		/// then kept as a child of the data-cell panel.
		/// </summary>
		Rectangle _marquee;
		/// <summary>
		/// Current scroll offset; the ScrollPosition setter clamps both coordinates to zero or
		/// below.
		/// </summary>
		Point _scrollPos;
		/// <summary>
		/// Written by Layout on every measure and arrange pass; the ScrollPosition setter and
		/// ScrollIntoView read it, so they use the sizes from the latest layout.
		/// </summary>
		Size _viewport;	// size of the data cells' area
		/// <summary>
		/// True while the ScrollPosition setter writes the scroll bar values, so
		/// ScrollBar_ValueChanged ignores the events this causes instead of setting ScrollPosition
		/// again.
		/// </summary>
		bool _syncingScrollBars;

		SelectionHandler _selHandler;
		MouseHandler _mouseHandler;
		EditHandler _editHandler;
		KeyboardHandler _keyHandler;
		/// <summary>
		/// Field initializers run before the constructor body, so the merge manager and cell
		/// factory exist before any panel is created.
		/// </summary>
		IMergeManager _mergeManager = new MergeManager();
		ICellFactory _cellFactory = new CellFactory();

		#endregion

		#region ** ctor

		static C1FlexGrid() {
			// no theme style: the grid builds its own parts
			DefaultStyleKeyProperty.OverrideMetadata(typeof(C1FlexGrid), new FrameworkPropertyMetadata(typeof(C1FlexGrid)));
		}
		/// <summary>
		/// Sets up the panels, the axis sharing, the children, the collection events and the
		/// handlers, in that order; the handlers are created last, when Rows, Columns and the
		/// scroll bars already exist.
		/// </summary>
		public C1FlexGrid() {
			// panels: the data cells own Rows and Columns, the headers and footers share one axis
			_cells = new GridPanel(this, CellType.Cell, 22, 80);
			_colHdr = new GridPanel(this, CellType.ColumnHeader, 22, 80);
			_colFtr = new GridPanel(this, CellType.ColumnFooter, 22, 80);
			_rowHdr = new GridPanel(this, CellType.RowHeader, 22, 24);
			_topLeft = new GridPanel(this, CellType.TopLeft, 22, 24);
			_botLeft = new GridPanel(this, CellType.BottomLeft, 22, 24);
			// The assignment chains right to left, so the header and footer panels get the very
			// same ColumnCollection object as _cells, and a column's width and order are held once
			// for all three.
			_colHdr.Columns = _colFtr.Columns = _cells.Columns;
			// Row headers share the data rows, so a data row that is resized or hidden is resized
			// or hidden in the row headers too.
			_rowHdr.Rows = _cells.Rows;
			// The top-left corner takes the header rows and the row-header columns, so it lines up
			// with both of its neighbours.
			_topLeft.Rows = _colHdr.Rows;
			_topLeft.Columns = _rowHdr.Columns;
			// Bottom-left does the same with the footer rows; no footer row is added here, unlike
			// the header row below, so the footer band starts with no rows.
			_botLeft.Rows = _colFtr.Rows;
			_botLeft.Columns = _rowHdr.Columns;
			// One header row and one row-header column give the header areas a size from the
			// start; through the sharing above, they also give the top-left corner its row and
			// column.
			_colHdr.Rows.Add(new Row());
			_rowHdr.Columns.Add(new Column());
			_panels = new GridPanel[] { _cells, _colHdr, _rowHdr, _topLeft, _colFtr, _botLeft };

			// scroll bars
			_sbV = new ScrollBar() { Orientation = Orientation.Vertical };
			// Both bars use the same handler, which reads both values, so moving either one sets
			// the full position.
			_sbH = new ScrollBar() { Orientation = Orientation.Horizontal };
			_sbV.ValueChanged += ScrollBar_ValueChanged;
			_sbH.ValueChanged += ScrollBar_ValueChanged;
			// This order must agree with VisualChildrenCount, GetVisualChild and LogicalChildren,
			// which all read this array.
			_children = new UIElement[] { _cells, _colHdr, _rowHdr, _topLeft, _colFtr, _botLeft, _sbV, _sbH };
			// Adding each element as both a visual and a logical child lets it take part in
			// layout, rendering and input, and receive inherited properties such as Foreground.
			foreach (var child in _children) {
				AddVisualChild(child);
				AddLogicalChild(child);
			}

			// lay out again when items come or go; keep a valid cursor
			_cells.Rows.CollectionChanged += Items_CollectionChanged;
			_cells.Columns.CollectionChanged += Items_CollectionChanged;
			_colHdr.Rows.CollectionChanged += Items_CollectionChanged;
			_colFtr.Rows.CollectionChanged += Items_CollectionChanged;
			_rowHdr.Columns.CollectionChanged += Items_CollectionChanged;

			// handlers
			_selHandler = new SelectionHandler(this);
			_mouseHandler = new MouseHandler(this);
			_editHandler = new EditHandler(this);
			_keyHandler = new KeyboardHandler(this);

			// With no focus visual style, WPF draws no dashed focus rectangle around the grid when
			// it gets keyboard focus.
			FocusVisualStyle = null;
		}

		#endregion

		#region ** panels, rows, columns, values

		/// <summary>
		/// The panels are public so that callers can pass one to GetMergedRange, and so that header
		/// rows and row-header columns can be added through ColumnHeaders.Rows and
		/// RowHeaders.Columns.
		/// </summary>
		public GridPanel Cells { get { return _cells; } }
		public GridPanel ColumnHeaders { get { return _colHdr; } }
		public GridPanel RowHeaders { get { return _rowHdr; } }
		public GridPanel TopLeftCells { get { return _topLeft; } }
		public GridPanel ColumnFooters { get { return _colFtr; } }
		public GridPanel BottomLeftCells { get { return _botLeft; } }
		/// <summary>
		/// Gets the data rows (shared by the data cells and the row headers).
		/// </summary>
		public RowCollection Rows { get { return _cells.Rows; } }
		/// <summary>
		/// Gets the data columns (shared by the data cells, column headers and footers).
		/// </summary>
		public ColumnCollection Columns { get { return _cells.Columns; } }
		/// <summary>
		/// Gets or sets the value of a data cell.
		/// </summary>
		public object this[int row, int col] {
			get { return _cells[row, col]; }
			set {
				// Writes through the data-cell panel, then redraws only that cell's range, so the
				// other cell elements are kept.
				_cells[row, col] = value;
				_cells.Invalidate(new CellRange(row, col));
			}
		}
		/// <summary>
		/// Valid only when CellRange.IsValid holds and the far edges are inside the current counts;
		/// with 10 rows, a range whose bottom row is 10 fails.
		/// </summary>
		public bool IsRangeValid(CellRange rng) {
			return rng.IsValid && rng.BottomRow < Rows.Count && rng.RightColumn < Columns.Count;
		}
		/// <summary>
		/// Drops the cell elements of every panel so they are created again.
		/// </summary>
		public void Invalidate() {
			// Each panel's Invalidate drops its cell elements; the outline is then placed again
			// from the current Selection.
			foreach (var panel in _panels) {
				panel.Invalidate();
			}
			UpdateMarquee();
		}
		/// <summary>
		/// Marks measure and arrange dirty on each panel and on the grid; unlike Invalidate, it
		/// does not call any panel's Invalidate.
		/// </summary>
		internal void OnLayoutChanged() {
			foreach (var panel in _panels) {
				panel.InvalidateMeasure();
				panel.InvalidateArrange();
			}
			InvalidateMeasure();
			InvalidateArrange();
		}
		/// <summary>
		/// Any change to a watched collection asks for a new measure and pulls the selection back
		/// into range. For example, with the cursor at row 12 and the rows reset to 5, a single
		/// cell at row 4, same column, is selected without scrolling. With no rows or no columns
		/// the selection is left alone.
		/// </summary>
		void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			InvalidateMeasure();
			if (!IsRangeValid(Selection) && Rows.Count > 0 && Columns.Count > 0) {
				var sel = Selection;
				Select(Math.Min(Math.Max(sel.Row, 0), Rows.Count - 1), Math.Min(Math.Max(sel.Column, 0), Columns.Count - 1), false);
			}
		}

		#endregion

		#region ** look and behaviour (dependency properties)

		/// <summary>
		/// Helper for look properties: each one gets OnLookChanged, so changing any of them
		/// invalidates every panel; SelectionMode is registered apart because it needs its own
		/// callback.
		/// </summary>
		static DependencyProperty Register(string name, Type type, object defaultValue) {
			return DependencyProperty.Register(name, type, typeof(C1FlexGrid), new PropertyMetadata(defaultValue, OnLookChanged));
		}
		static void OnLookChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((C1FlexGrid)d).Invalidate();
		}
		/// <summary>
		/// A frozen brush cannot be changed and can be used from any thread, which matters because
		/// these defaults sit in static metadata shared by every grid instance.
		/// </summary>
		static Brush Solid(byte r, byte g, byte b) {
			var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
			brush.Freeze();
			return brush;
		}

		public static readonly DependencyProperty RowBackgroundProperty = Register("RowBackground", typeof(Brush), Brushes.White);
		public static readonly DependencyProperty AlternatingRowBackgroundProperty = Register("AlternatingRowBackground", typeof(Brush), null);
		public static readonly DependencyProperty GroupRowBackgroundProperty = Register("GroupRowBackground", typeof(Brush), Solid(0xE4, 0xE8, 0xEE));
		public static readonly DependencyProperty GroupRowForegroundProperty = Register("GroupRowForeground", typeof(Brush), null);
		public static readonly DependencyProperty CursorBackgroundProperty = Register("CursorBackground", typeof(Brush), Solid(0xA8, 0xCC, 0xF0));
		public static readonly DependencyProperty CursorForegroundProperty = Register("CursorForeground", typeof(Brush), null);
		public static readonly DependencyProperty SelectionBackgroundProperty = Register("SelectionBackground", typeof(Brush), Solid(0xD0, 0xE4, 0xF8));
		public static readonly DependencyProperty SelectionForegroundProperty = Register("SelectionForeground", typeof(Brush), null);
		public static readonly DependencyProperty EditorBackgroundProperty = Register("EditorBackground", typeof(Brush), Brushes.White);
		public static readonly DependencyProperty EditorForegroundProperty = Register("EditorForeground", typeof(Brush), null);
		public static readonly DependencyProperty GridLinesBrushProperty = Register("GridLinesBrush", typeof(Brush), Solid(0xD8, 0xD8, 0xD8));
		public static readonly DependencyProperty HeaderGridLinesBrushProperty = Register("HeaderGridLinesBrush", typeof(Brush), Solid(0xA0, 0xA0, 0xA0));
		public static readonly DependencyProperty ColumnHeaderBackgroundProperty = Register("ColumnHeaderBackground", typeof(Brush), Solid(0xEE, 0xEE, 0xEE));
		public static readonly DependencyProperty ColumnHeaderForegroundProperty = Register("ColumnHeaderForeground", typeof(Brush), null);
		public static readonly DependencyProperty ColumnHeaderSelectedBackgroundProperty = Register("ColumnHeaderSelectedBackground", typeof(Brush), Solid(0xD4, 0xD4, 0xD4));
		public static readonly DependencyProperty RowHeaderBackgroundProperty = Register("RowHeaderBackground", typeof(Brush), Solid(0xEE, 0xEE, 0xEE));
		public static readonly DependencyProperty RowHeaderForegroundProperty = Register("RowHeaderForeground", typeof(Brush), null);
		public static readonly DependencyProperty RowHeaderSelectedBackgroundProperty = Register("RowHeaderSelectedBackground", typeof(Brush), Solid(0xD4, 0xD4, 0xD4));
		public static readonly DependencyProperty TopLeftCellBackgroundProperty = Register("TopLeftCellBackground", typeof(Brush), Solid(0xEE, 0xEE, 0xEE));
		public static readonly DependencyProperty BottomRightCellBackgroundProperty = Register("BottomRightCellBackground", typeof(Brush), Solid(0xEE, 0xEE, 0xEE));
		public static readonly DependencyProperty HeaderFontWeightProperty = Register("HeaderFontWeight", typeof(FontWeight?), null);

		public static readonly DependencyProperty IsReadOnlyProperty = Register("IsReadOnly", typeof(bool), false);
		public static readonly DependencyProperty AllowSortingProperty = Register("AllowSorting", typeof(bool), true);
		public static readonly DependencyProperty ShowSortProperty = Register("ShowSort", typeof(bool), true);
		public static readonly DependencyProperty AllowResizingProperty = Register("AllowResizing", typeof(AllowResizing), AllowResizing.Both);
		public static readonly DependencyProperty AllowDraggingProperty = Register("AllowDragging", typeof(AllowDragging), AllowDragging.Columns);
		public static readonly DependencyProperty KeyActionEnterProperty = Register("KeyActionEnter", typeof(KeyAction), KeyAction.MoveDown);
		public static readonly DependencyProperty KeyActionTabProperty = Register("KeyActionTab", typeof(KeyAction), KeyAction.MoveAcross);
		public static readonly DependencyProperty ClipboardCopyModeProperty = Register("ClipboardCopyMode", typeof(ClipboardMode), ClipboardMode.ExcludeHeader);
		public static readonly DependencyProperty ClipboardPasteModeProperty = Register("ClipboardPasteMode", typeof(ClipboardMode), ClipboardMode.ExcludeHeader);
		public static readonly DependencyProperty GridLinesVisibilityProperty = Register("GridLinesVisibility", typeof(GridLinesVisibility), GridLinesVisibility.All);
		public static readonly DependencyProperty GroupRowPositionProperty = Register("GroupRowPosition", typeof(GroupRowPosition), GroupRowPosition.AboveData);
		public static readonly DependencyProperty AreRowGroupHeadersFrozenProperty = Register("AreRowGroupHeadersFrozen", typeof(bool), true);
		public static readonly DependencyProperty TreeIndentProperty = Register("TreeIndent", typeof(double), 14.0);
		public static readonly DependencyProperty ShowOutlineBarProperty = Register("ShowOutlineBar", typeof(bool), false);
		/// <summary>
		/// One converter instance is created in the metadata and shared by every grid; it turns a
		/// CollectionViewGroup into text such as "East (3 items)" and returns any other value
		/// unchanged.
		/// </summary>
		public static readonly DependencyProperty GroupHeaderConverterProperty = Register("GroupHeaderConverter", typeof(IValueConverter), new GroupHeaderTextConverter());
		/// <summary>
		/// Its callback copies each new value to _selHandler and does not invalidate the grid;
		/// callbacks run only on a change, so the default value is never passed to the handler this
		/// way.
		/// </summary>
		public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(C1FlexGrid),
			new PropertyMetadata(SelectionMode.CellRange, (d, e) => ((C1FlexGrid)d)._selHandler.SelectionMode = (SelectionMode)e.NewValue));

		/// <summary>Gets or sets the background of even data rows.</summary>
		public Brush RowBackground { get { return (Brush)GetValue(RowBackgroundProperty); } set { SetValue(RowBackgroundProperty, value); } }
		/// <summary>Gets or sets the background of odd data rows (null uses RowBackground).</summary>
		public Brush AlternatingRowBackground { get { return (Brush)GetValue(AlternatingRowBackgroundProperty); } set { SetValue(AlternatingRowBackgroundProperty, value); } }
		public Brush GroupRowBackground { get { return (Brush)GetValue(GroupRowBackgroundProperty); } set { SetValue(GroupRowBackgroundProperty, value); } }
		public Brush GroupRowForeground { get { return (Brush)GetValue(GroupRowForegroundProperty); } set { SetValue(GroupRowForegroundProperty, value); } }
		public Brush CursorBackground { get { return (Brush)GetValue(CursorBackgroundProperty); } set { SetValue(CursorBackgroundProperty, value); } }
		public Brush CursorForeground { get { return (Brush)GetValue(CursorForegroundProperty); } set { SetValue(CursorForegroundProperty, value); } }
		public Brush SelectionBackground { get { return (Brush)GetValue(SelectionBackgroundProperty); } set { SetValue(SelectionBackgroundProperty, value); } }
		public Brush SelectionForeground { get { return (Brush)GetValue(SelectionForegroundProperty); } set { SetValue(SelectionForegroundProperty, value); } }
		public Brush EditorBackground { get { return (Brush)GetValue(EditorBackgroundProperty); } set { SetValue(EditorBackgroundProperty, value); } }
		public Brush EditorForeground { get { return (Brush)GetValue(EditorForegroundProperty); } set { SetValue(EditorForegroundProperty, value); } }
		public Brush GridLinesBrush { get { return (Brush)GetValue(GridLinesBrushProperty); } set { SetValue(GridLinesBrushProperty, value); } }
		public Brush HeaderGridLinesBrush { get { return (Brush)GetValue(HeaderGridLinesBrushProperty); } set { SetValue(HeaderGridLinesBrushProperty, value); } }
		public Brush ColumnHeaderBackground { get { return (Brush)GetValue(ColumnHeaderBackgroundProperty); } set { SetValue(ColumnHeaderBackgroundProperty, value); } }
		public Brush ColumnHeaderForeground { get { return (Brush)GetValue(ColumnHeaderForegroundProperty); } set { SetValue(ColumnHeaderForegroundProperty, value); } }
		public Brush ColumnHeaderSelectedBackground { get { return (Brush)GetValue(ColumnHeaderSelectedBackgroundProperty); } set { SetValue(ColumnHeaderSelectedBackgroundProperty, value); } }
		public Brush RowHeaderBackground { get { return (Brush)GetValue(RowHeaderBackgroundProperty); } set { SetValue(RowHeaderBackgroundProperty, value); } }
		public Brush RowHeaderForeground { get { return (Brush)GetValue(RowHeaderForegroundProperty); } set { SetValue(RowHeaderForegroundProperty, value); } }
		public Brush RowHeaderSelectedBackground { get { return (Brush)GetValue(RowHeaderSelectedBackgroundProperty); } set { SetValue(RowHeaderSelectedBackgroundProperty, value); } }
		public Brush TopLeftCellBackground { get { return (Brush)GetValue(TopLeftCellBackgroundProperty); } set { SetValue(TopLeftCellBackgroundProperty, value); } }
		public Brush BottomRightCellBackground { get { return (Brush)GetValue(BottomRightCellBackgroundProperty); } set { SetValue(BottomRightCellBackgroundProperty, value); } }
		public FontWeight? HeaderFontWeight { get { return (FontWeight?)GetValue(HeaderFontWeightProperty); } set { SetValue(HeaderFontWeightProperty, value); } }

		/// <summary>Gets or sets whether the user may not edit any cell.</summary>
		public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
		/// <summary>Gets or sets whether clicking a column header sorts the data.</summary>
		public bool AllowSorting { get { return (bool)GetValue(AllowSortingProperty); } set { SetValue(AllowSortingProperty, value); } }
		/// <summary>Gets or sets whether the last header row shows the sort direction.</summary>
		public bool ShowSort { get { return (bool)GetValue(ShowSortProperty); } set { SetValue(ShowSortProperty, value); } }
		public AllowResizing AllowResizing { get { return (AllowResizing)GetValue(AllowResizingProperty); } set { SetValue(AllowResizingProperty, value); } }
		public AllowDragging AllowDragging { get { return (AllowDragging)GetValue(AllowDraggingProperty); } set { SetValue(AllowDraggingProperty, value); } }
		public KeyAction KeyActionEnter { get { return (KeyAction)GetValue(KeyActionEnterProperty); } set { SetValue(KeyActionEnterProperty, value); } }
		public KeyAction KeyActionTab { get { return (KeyAction)GetValue(KeyActionTabProperty); } set { SetValue(KeyActionTabProperty, value); } }
		public ClipboardMode ClipboardCopyMode { get { return (ClipboardMode)GetValue(ClipboardCopyModeProperty); } set { SetValue(ClipboardCopyModeProperty, value); } }
		public ClipboardMode ClipboardPasteMode { get { return (ClipboardMode)GetValue(ClipboardPasteModeProperty); } set { SetValue(ClipboardPasteModeProperty, value); } }
		public SelectionMode SelectionMode { get { return (SelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
		public GridLinesVisibility GridLinesVisibility { get { return (GridLinesVisibility)GetValue(GridLinesVisibilityProperty); } set { SetValue(GridLinesVisibilityProperty, value); } }
		public GroupRowPosition GroupRowPosition { get { return (GroupRowPosition)GetValue(GroupRowPositionProperty); } set { SetValue(GroupRowPositionProperty, value); } }
		/// <summary>Gets or sets whether group captions stay in view when scrolling sideways.</summary>
		public bool AreRowGroupHeadersFrozen { get { return (bool)GetValue(AreRowGroupHeadersFrozenProperty); } set { SetValue(AreRowGroupHeadersFrozenProperty, value); } }
		/// <summary>Gets or sets the indent per group level in pixels.</summary>
		public double TreeIndent { get { return (double)GetValue(TreeIndentProperty); } set { SetValue(TreeIndentProperty, value); } }
		/// <summary>Gets or sets whether the column header shows buttons that collapse groups to a level.</summary>
		public bool ShowOutlineBar { get { return (bool)GetValue(ShowOutlineBarProperty); } set { SetValue(ShowOutlineBarProperty, value); } }
		/// <summary>Gets or sets the converter from a group (parameter: the GroupRow) to its caption.</summary>
		public IValueConverter GroupHeaderConverter { get { return (IValueConverter)GetValue(GroupHeaderConverterProperty); } set { SetValue(GroupHeaderConverterProperty, value); } }

		#endregion

		#region ** events

		/// <summary>
		/// Each event is raised through the matching On method below.
		/// </summary>
		public event MouseButtonEventHandler Click;
		public event MouseButtonEventHandler DoubleClick;
		public event EventHandler<CellRangeEventArgs> SelectionChanging;
		public event EventHandler<CellRangeEventArgs> SelectionChanged;
		public event EventHandler<CellRangeEventArgs> ResizingColumn;
		public event EventHandler<CellRangeEventArgs> ResizedColumn;
		public event EventHandler<CellRangeEventArgs> ResizingRow;
		public event EventHandler<CellRangeEventArgs> ResizedRow;
		public event EventHandler<CellRangeEventArgs> DraggingColumn;
		public event EventHandler<CellRangeEventArgs> DraggedColumn;
		public event EventHandler<CellRangeEventArgs> DraggingRow;
		public event EventHandler<CellRangeEventArgs> DraggedRow;
		public event EventHandler<CellRangeEventArgs> SortingColumn;
		public event EventHandler<CellRangeEventArgs> SortedColumn;
		public event EventHandler<CellEditEventArgs> BeginningEdit;
		public event EventHandler<CellEditEventArgs> PrepareCellForEdit;
		public event EventHandler<CellEditEventArgs> CellEditEnding;
		public event EventHandler<CellEditEventArgs> CellEditEnded;
		public event EventHandler<CellEditEventArgs> RowEditEnding;
		public event EventHandler<CellEditEventArgs> RowEditEnded;

		/// <summary>
		/// The On methods are protected internal and virtual, so the handlers in this assembly
		/// raise the events through them, and a derived grid can override one to act before or
		/// instead of the subscribers.
		/// </summary>
		protected internal virtual void OnClick(MouseButtonEventArgs e) { if (Click != null) Click(this, e); }
		protected internal virtual void OnDoubleClick(MouseButtonEventArgs e) { if (DoubleClick != null) DoubleClick(this, e); }
		protected internal virtual void OnSelectionChanging(CellRangeEventArgs e) { if (SelectionChanging != null) SelectionChanging(this, e); }
		protected internal virtual void OnSelectionChanged(CellRangeEventArgs e) { if (SelectionChanged != null) SelectionChanged(this, e); }
		protected internal virtual void OnResizingColumn(CellRangeEventArgs e) { if (ResizingColumn != null) ResizingColumn(this, e); }
		protected internal virtual void OnResizedColumn(CellRangeEventArgs e) { if (ResizedColumn != null) ResizedColumn(this, e); }
		protected internal virtual void OnResizingRow(CellRangeEventArgs e) { if (ResizingRow != null) ResizingRow(this, e); }
		protected internal virtual void OnResizedRow(CellRangeEventArgs e) { if (ResizedRow != null) ResizedRow(this, e); }
		protected internal virtual void OnDraggingColumn(CellRangeEventArgs e) { if (DraggingColumn != null) DraggingColumn(this, e); }
		protected internal virtual void OnDraggedColumn(CellRangeEventArgs e) { if (DraggedColumn != null) DraggedColumn(this, e); }
		protected internal virtual void OnDraggingRow(CellRangeEventArgs e) { if (DraggingRow != null) DraggingRow(this, e); }
		protected internal virtual void OnDraggedRow(CellRangeEventArgs e) { if (DraggedRow != null) DraggedRow(this, e); }
		protected internal virtual void OnSortingColumn(CellRangeEventArgs e) { if (SortingColumn != null) SortingColumn(this, e); }
		protected internal virtual void OnSortedColumn(CellRangeEventArgs e) { if (SortedColumn != null) SortedColumn(this, e); }
		protected internal virtual void OnBeginningEdit(CellEditEventArgs e) { if (BeginningEdit != null) BeginningEdit(this, e); }
		protected internal virtual void OnPrepareCellForEdit(CellEditEventArgs e) { if (PrepareCellForEdit != null) PrepareCellForEdit(this, e); }
		protected internal virtual void OnCellEditEnding(CellEditEventArgs e) { if (CellEditEnding != null) CellEditEnding(this, e); }
		protected internal virtual void OnCellEditEnded(CellEditEventArgs e) { if (CellEditEnded != null) CellEditEnded(this, e); }
		protected internal virtual void OnRowEditEnding(CellEditEventArgs e) { if (RowEditEnding != null) RowEditEnding(this, e); }
		protected internal virtual void OnRowEditEnded(CellEditEventArgs e) { if (RowEditEnded != null) RowEditEnded(this, e); }

		#endregion

		#region ** cells

		/// <summary>
		/// Every cell element comes from _cellFactory and is returned to it through DisposeCell;
		/// the panel passes only its CellType and the cell range.
		/// </summary>
		internal ICellFactory GetCellFactory() {
			return _cellFactory;
		}
		internal FrameworkElement CreateCell(GridPanel panel, CellRange rng) {
			return _cellFactory.CreateCell(this, panel.CellType, rng);
		}
		internal void DisposeCell(GridPanel panel, FrameworkElement cell) {
			_cellFactory.DisposeCell(this, panel.CellType, cell);
		}
		/// <summary>
		/// Gets the range of merged cells of a panel that contains the given range.
		/// </summary>
		public CellRange GetMergedRange(GridPanel panel, CellRange rng) {
			// Merging is decided by _mergeManager per panel type; UpdateMarquee uses this so that
			// a single selected cell is outlined as its whole merged block.
			return _mergeManager.GetMergedRange(this, panel.CellType, rng);
		}
		public HitTestInfo HitTest(MouseEventArgs e) {
			return new HitTestInfo(this, null, e, new Point());
		}
		/// <summary>
		/// Places the selection outline over the selected (merged) range of the data cells.
		/// </summary>
		internal void UpdateMarquee() {
			var sel = Selection;
			// The outline is created only once a valid selection exists. ZIndex 2 puts it above
			// siblings with a lower ZIndex in the data-cell panel, and with hit testing off,
			// clicks still reach the cells beneath it.
			if (_marquee == null) {
				if (!IsRangeValid(sel)) return;
				_marquee = new Rectangle() { StrokeThickness = 2, IsHitTestVisible = false };
				Panel.SetZIndex(_marquee, 2);
				_cells.Children.Add(_marquee);
			}
			// An empty rectangle means the outline is collapsed; this is the case whenever the
			// selection is not a valid range.
			Rect rc = Rect.Empty;
			if (IsRangeValid(sel)) {
				// In the row-based modes, the outline spans every column of the selected rows,
				// whatever columns the selection holds.
				if (SelectionMode == SelectionMode.Row || SelectionMode == SelectionMode.RowRange || SelectionMode == SelectionMode.ListBox) {
					sel.Column = 0;
					sel.Column2 = Columns.Count - 1;
				} else if (SelectionMode == SelectionMode.Cell || sel.IsSingleCell) {
					sel = GetMergedRange(_cells, new CellRange(sel.Row, sel.Column));
				}
				// The panel turns the range into a rectangle in its own coordinates, which is
				// where the outline lives.
				rc = _cells.GetCellRect(sel);
			}
			_marquee.Visibility = rc.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
			if (!rc.IsEmpty) {
				// The stroke follows the grid's Foreground on each update. The outline is measured
				// and arranged here directly to the cell rectangle, without waiting for the
				// panel's layout pass.
				_marquee.Stroke = Foreground;
				_marquee.Measure(rc.Size);
				_marquee.Arrange(rc);
			}
		}

		#endregion

		#region ** layout and scrolling

		/// <summary>
		/// The children come from the fixed _children array, so the count is always eight.
		/// </summary>
		protected override int VisualChildrenCount {
			get { return _children.Length; }
		}
		protected override Visual GetVisualChild(int index) {
			return _children[index];
		}
		protected override System.Collections.IEnumerator LogicalChildren {
			get { return _children.GetEnumerator(); }
		}
		/// <summary>
		/// Measure and arrange share Layout; only the arrange pass positions the elements.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize) {
			return Layout(availableSize, false);
		}
		protected override Size ArrangeOverride(Size finalSize) {
			Layout(finalSize, true);
			// Setting the same value still runs the setter, which clamps with the _viewport just
			// computed and brings the panels and scroll bars back in line with the new sizes.
			ScrollPosition = _scrollPos;	// clamp to the new content and viewport
			UpdateMarquee();
			return finalSize;
		}
		protected override void OnRender(DrawingContext dc) {
			// Only the grid's own Background is painted here; the cells are drawn by the panels.
			if (Background != null) dc.DrawRectangle(Background, null, new Rect(RenderSize));
		}
		/// <summary>
		/// Lays out the panels in a 3 x 3 arrangement (headers, cells, footers) with the scroll
		/// bars right and below, shown only when the data cells do not fit.
		/// </summary>
		Size Layout(Size size, bool arrange) {
			// Sizes of the fixed parts (row-header width, header and footer heights) and of the
			// data (all column widths and row heights) come from the totals of the axes.
			double rhW = _rowHdr.Columns.GetTotalSize(), chH = _colHdr.Rows.GetTotalSize(), cfH = _colFtr.Rows.GetTotalSize();
			double cw = Columns.GetTotalSize(), ch = Rows.GetTotalSize();
			double sw = SystemParameters.VerticalScrollBarWidth, sh = SystemParameters.HorizontalScrollBarHeight;
			// Under an unlimited constraint the grid asks for the size of its content.
			double w = double.IsInfinity(size.Width) ? rhW + cw : size.Width;
			double h = double.IsInfinity(size.Height) ? chH + ch + cfH : size.Height;
			// The vertical bar is decided first, then the horizontal bar allowing for the vertical
			// bar's width, then the vertical bar again allowing for the horizontal bar's height,
			// since each bar can make the other one needed. For example, with h 300, w 400 and a
			// bar size of 17: heights 22+270 = 292 fit, so there is no vertical bar; widths 24+390
			// = 414 exceed 400, so the horizontal bar is shown; 292 now exceeds 283, so the
			// vertical bar is shown too.
			bool vs = chH + ch + cfH > h;
			bool hs = rhW + cw > w - (vs ? sw : 0);
			if (hs && !vs) vs = chH + ch + cfH > h - sh;
			// With an unlimited constraint, the shown bars are added to the desired size, so the
			// content keeps its full room.
			if (double.IsInfinity(size.Width) && vs) w += sw;
			if (double.IsInfinity(size.Height) && hs) h += sh;
			// The viewport is the space left for the data cells after the headers, footers and
			// shown bars, and is never negative.
			double vw = Math.Max(0, w - rhW - (vs ? sw : 0)), vh = Math.Max(0, h - chH - cfH - (hs ? sh : 0));
			_viewport = new Size(vw, vh);

			// The row-header band is rhW wide on the left and the header band is chH tall on top;
			// the footer band starts at chH + vh, right above the horizontal bar's band.
			Place(_topLeft, 0, 0, rhW, chH, arrange);
			Place(_colHdr, rhW, 0, vw, chH, arrange);
			Place(_rowHdr, 0, chH, rhW, vh, arrange);
			Place(_cells, rhW, chH, vw, vh, arrange);
			Place(_botLeft, 0, chH + vh, rhW, cfH, arrange);
			Place(_colFtr, rhW, chH + vh, vw, cfH, arrange);

			_sbV.Visibility = vs ? Visibility.Visible : Visibility.Collapsed;
			_sbH.Visibility = hs ? Visibility.Visible : Visibility.Collapsed;
			// Both bars are placed even when collapsed. The vertical bar runs from the top down to
			// the horizontal bar, alongside the headers and footers; the horizontal bar starts at
			// the left edge, below the row headers too.
			Place(_sbV, w - sw, 0, sw, h - (hs ? sh : 0), arrange);
			Place(_sbH, 0, h - sh, w - (vs ? sw : 0), sh, arrange);
			// Bar values run from 0 to the hidden amount. For example, 1000 px of rows in a 300 px
			// viewport gives Maximum 700 and ViewportSize 300, a page step of 300 and a line step
			// of one default row.
			_sbV.Maximum = Math.Max(0, ch - vh);
			_sbV.ViewportSize = _sbV.LargeChange = vh;
			_sbV.SmallChange = Rows.DefaultSize;
			_sbH.Maximum = Math.Max(0, cw - vw);
			_sbH.ViewportSize = _sbH.LargeChange = vw;
			_sbH.SmallChange = Columns.DefaultSize;
			return new Size(w, h);
		}
		static void Place(UIElement e, double x, double y, double w, double h, bool arrange) {
			// Negative sizes from tight space are clamped to zero before measuring. Grid panels
			// are clipped to their own bounds on arrange, so cells that are partly scrolled out do
			// not draw over neighbouring panels.
			var size = new Size(Math.Max(0, w), Math.Max(0, h));
			e.Measure(size);
			if (arrange) {
				e.Arrange(new Rect(new Point(x, y), size));
				if (e is GridPanel) e.Clip = new RectangleGeometry(new Rect(size));
			}
		}
		internal ScrollBar ScrollBarVertical {
			get { return _sbV; }
		}
		internal CellRange ViewRange {
			get { return _cells.ViewRange; }
		}
		/// <summary>
		/// Gets or sets the scroll offset of the data (zero or negative); it is clamped to the
		/// content and passed on to the panels and scroll bars.
		/// </summary>
		public Point ScrollPosition {
			get { return _scrollPos; }
			set {
				// The largest offsets are the content size minus the viewport. For example, 900 px
				// of columns in a 600 px viewport gives maxX 300, so X is held within -300 to 0:
				// 50 becomes 0 and -500 becomes -300.
				double maxX = Math.Max(0, Columns.GetTotalSize() - _viewport.Width), maxY = Math.Max(0, Rows.GetTotalSize() - _viewport.Height);
				value.X = Math.Max(-maxX, Math.Min(0, value.X));
				value.Y = Math.Max(-maxY, Math.Min(0, value.Y));
				// Everything below runs even when the value is unchanged, so the panels and bars
				// are resynced; only the outline update waits for a real change.
				bool changed = value != _scrollPos;
				_scrollPos = value;
				_cells.ScrollPosition = value;
				// Column headers and footers follow only the horizontal offset and row headers
				// only the vertical one; the corner panels are never given an offset.
				_colHdr.ScrollPosition = _colFtr.ScrollPosition = new Point(value.X, 0);
				_rowHdr.ScrollPosition = new Point(0, value.Y);
				_syncingScrollBars = true;
				// The bar values are the offsets with their sign flipped.
				_sbH.Value = -value.X;
				_sbV.Value = -value.Y;
				_syncingScrollBars = false;
				if (changed) UpdateMarquee();
			}
		}
		void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if (!_syncingScrollBars) {
				// Scrolling by the user goes through the setter, which clamps the position and
				// passes it to the panels.
				ScrollPosition = new Point(-_sbH.Value, -_sbV.Value);
			}
		}
		/// <summary>
		/// Scrolls so the cell is in view; -1 leaves that direction alone.
		/// </summary>
		public void ScrollIntoView(int row, int col) {
			var pos = _scrollPos;
			// Frozen rows and columns are always in view, so they are skipped; so is an axis whose
			// viewport is still zero before the first layout.
			if (row > -1 && row < Rows.Count && !Rows.IsFrozen(row) && _viewport.Height > 0) {
				pos.Y = ScrollIntoView(pos.Y, Rows.GetItemPosition(row), Rows.GetItemSize(row), Rows.GetFrozenSize(), _viewport.Height);
			}
			if (col > -1 && col < Columns.Count && !Columns.IsFrozen(col) && _viewport.Width > 0) {
				pos.X = ScrollIntoView(pos.X, Columns.GetItemPosition(col), Columns.GetItemSize(col), Columns.GetFrozenSize(), _viewport.Width);
			}
			ScrollPosition = pos;
		}
		/// <summary>
		/// Works on one axis, with the current offset (zero or less), the item's start and size,
		/// the frozen band's size and the viewport length. An item starting under the frozen band
		/// is moved to sit just after it. An item ending past the viewport is moved so its end
		/// meets the viewport's end, but never so far that its start goes under the frozen band.
		/// Example: frozen 0, view 300, item at 400 with size 20 and offset 0: 420 &gt; 300 gives
		/// max(-120, -400) = -120, so the item ends at 300.
		/// </summary>
		static double ScrollIntoView(double scroll, double start, double size, double frozen, double view) {
			if (start + scroll < frozen) return frozen - start;
			if (start + size + scroll > view) return Math.Max(view - start - size, frozen - start);
			return scroll;
		}
		// double-clicking a splitter sizes to the cells in view (GridPanel measures its cached elements)
		public void AutoSizeColumn(int col, double extra) {
			// The width is the larger of the data and header measurements; a result of zero leaves
			// the width unchanged.
			double w = Math.Max(_cells.AutoSizeColumn(col, extra, false), _colHdr.AutoSizeColumn(col, extra, false));
			if (w > 0) Columns[col].Width = new GridLength(w);
		}
		public void AutoSizeRow(int row, double extra) {
			// Same as AutoSizeColumn for a data row, measured in the data cells and the row
			// headers.
			double h = Math.Max(_cells.AutoSizeRow(row, extra, false), _rowHdr.AutoSizeRow(row, extra, false));
			if (h > 0) Rows[row].Height = h;
		}
		public void AutoSizeFixedColumn(int col, double extra) {
			// The fixed versions size row-header columns and header rows, measuring each against
			// the corner panel that shares its axis.
			double w = Math.Max(_rowHdr.AutoSizeColumn(col, extra, false), _topLeft.AutoSizeColumn(col, extra, false));
			if (w > 0) _rowHdr.Columns[col].Width = new GridLength(w);
		}
		public void AutoSizeFixedRow(int row, double extra) {
			double h = Math.Max(_colHdr.AutoSizeRow(row, extra, false), _topLeft.AutoSizeRow(row, extra, false));
			if (h > 0) _colHdr.Rows[row].Height = h;
		}

		#endregion

		#region ** selection

		internal SelectionHandler SelectionHandler {
			get { return _selHandler; }
		}
		public CellRange Selection {
			get { return _selHandler.Selection; }
		}
		/// <summary>
		/// Every Select overload ends in the five-argument form, which hands over to the selection
		/// handler; the two-argument form scrolls the cell into view.
		/// </summary>
		public void Select(CellRange rng, bool scrollIntoView) {
			Select(rng.Row, rng.Column, rng.Row2, rng.Column2, scrollIntoView);
		}
		public void Select(int row, int col) {
			Select(row, col, true);
		}
		public void Select(int row, int col, bool scrollIntoView) {
			Select(row, col, row, col, scrollIntoView);
		}
		public void Select(int row, int col, int row2, int col2, bool scrollIntoView) {
			_selHandler.Select(row, col, row2, col2, scrollIntoView);
		}
		public void SelectAll() {
			Select(0, 0, Rows.Count - 1, Columns.Count - 1, false);
		}
		public SelectedState GetSelectedState(CellRange rng) {
			return _selHandler.GetSelectedState(rng);
		}
		/// <summary>
		/// Makes the item of the cursor row the current item of the collection view.
		/// </summary>
		internal void UpdateSelectedItems() {
			var sel = Selection;
			// Only a row with a DataItem moves the view's current item; otherwise the current item
			// is left as it was.
			if (_view != null && sel.Row > -1 && sel.Row < Rows.Count && Rows[sel.Row].DataItem != null) {
				_view.MoveCurrentTo(Rows[sel.Row].DataItem);
			}
		}

		#endregion

		#region ** editing, keyboard, clipboard

		public FrameworkElement ActiveEditor {
			get { return _editHandler.ActiveEditor; }
		}
		public bool StartEditing(bool fullEdit) {
			// Starts editing at the cursor cell, the top-left cell of Selection.
			return StartEditing(fullEdit, Selection.Row, Selection.Column);
		}
		public bool StartEditing(bool fullEdit, int row, int col) {
			return _editHandler.StartEditing(fullEdit, row, col);
		}
		internal bool AllowEditing(int row, int col) {
			return _editHandler.AllowEditing(row, col);
		}
		internal void HandleKeyDown(KeyEventArgs e) {
			_keyHandler.HandleKeyDown(e);
		}
		/// <summary>
		/// Copies the selected cells to the clipboard as text: tabs between cells, a new line
		/// after each row; hidden rows and columns are left out.
		/// </summary>
		public void Copy() {
			// In the row-based modes, every column of the selected rows is copied. Rows and
			// columns whose size is zero or less count as hidden and are left out. For example,
			// columns 0 to 2 with column 1 hidden give "a\tc" for each row, and every row ends in
			// CR LF, the last one included.
			var sel = Selection;
			if (!IsRangeValid(sel)) return;
			if (SelectionMode == SelectionMode.Row || SelectionMode == SelectionMode.RowRange || SelectionMode == SelectionMode.ListBox) {
				sel.Column = 0;
				sel.Column2 = Columns.Count - 1;
			}
			var sb = new StringBuilder();
			for (int r = sel.TopRow; r <= sel.BottomRow; r++) {
				if (Rows.GetItemSize(r) <= 0) continue;
				string sep = string.Empty;
				for (int c = sel.LeftColumn; c <= sel.RightColumn; c++) {
					if (Columns.GetItemSize(c) <= 0) continue;
					// The text comes from GetDataFormatted, so copied values carry the column's
					// display formatting.
					sb.Append(sep).Append(Rows[r].GetDataFormatted(Columns[c]));
					sep = "\t";
				}
				sb.Append("\r\n");
			}
			Clipboard.SetText(sb.ToString());
		}
		/// <summary>
		/// Pastes tab and new-line separated text into the cells from the cursor on; numeric
		/// text becomes a number in columns without a data type. Read-only cells are skipped.
		/// </summary>
		public void Paste() {
			var sel = Selection;
			if (!IsRangeValid(sel) || !Clipboard.ContainsText()) return;
			// CR LF is turned into LF first, so text with either kind of line break splits into
			// the same lines.
			var lines = Clipboard.GetText().Replace("\r\n", "\n").Split('\n');
			// A final line break leaves an empty last piece, which is not pasted:
			// "1\t2\r\n3\t4\r\n" splits into three pieces, and count is 2.
			int count = lines.Length > 0 && lines[lines.Length - 1].Length == 0 ? lines.Length - 1 : lines.Length;
			int lastCol = sel.LeftColumn;
			// The paste starts at the selection's top-left and runs right and down past the
			// selection's size; values beyond the last row or column are dropped.
			for (int i = 0, r = sel.TopRow; i < count && r < Rows.Count; i++, r++) {
				var values = lines[i].Split('\t');
				for (int j = 0, c = sel.LeftColumn; j < values.Length && c < Columns.Count; j++, c++) {
					// A cell refused by AllowEditing is skipped, but it still uses up its
					// position, so the values after it stay in their own columns.
					if (!AllowEditing(r, c)) continue;
					var col = Columns[c];
					object value = values[j];
					// Columns that are untyped or of type object get numeric text as a double,
					// parsed with the grid's culture; typed columns receive the string here
					// unchanged.
					if (col.DataType == null || col.DataType == typeof(object)) value = StringToNumber(value);
					Rows[r][col] = value;
					// Records the right-most column written, so that aggregates are refreshed only
					// for the columns from the left edge to there.
					lastCol = Math.Max(lastCol, c);
				}
			}
			// Aggregates are recomputed once for each touched column after all rows are written,
			// not once per cell.
			for (int c = sel.LeftColumn; c <= lastCol; c++) {
				UpdateFooterAggregates(Columns[c]);
			}
			// Only the data cells are redrawn here; SetAggregates already redraws the cells and
			// footers for columns that have an aggregate.
			_cells.Invalidate();
		}

		#endregion
	}
}
