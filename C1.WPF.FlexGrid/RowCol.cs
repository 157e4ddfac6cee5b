using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// The state shared by rows and columns: owner, index, flags, size and styles.
	/// </summary>
	public class RowCol {
		internal IRowColCollection _list;
		internal int _index = -1;
		internal double _size = -1;	// -1: use the collection's default size
		RowColFlags _flags = RowColFlags.Visible | RowColFlags.AllowDragging | RowColFlags.AllowResizing | RowColFlags.AllowSorting;

		/// <summary>
		/// Gets the grid that owns this item, or null when the item is in no grid.
		/// </summary>
		public C1FlexGrid Grid {
			get { return _list != null && _list.Panel != null ? _list.Panel.Grid : null; }
		}
		/// <summary>
		/// Gets the position of this item in its collection.
		/// </summary>
		public int Index {
			get { return _index; }
		}
		public bool Visible {
			get { return GetFlag(RowColFlags.Visible); }
			set { SetFlag(RowColFlags.Visible, value); OnSizeChanged(); }
		}
		public bool AllowDragging {
			get { return GetFlag(RowColFlags.AllowDragging); }
			set { SetFlag(RowColFlags.AllowDragging, value); }
		}
		public bool AllowResizing {
			get { return GetFlag(RowColFlags.AllowResizing); }
			set { SetFlag(RowColFlags.AllowResizing, value); }
		}
		/// <summary>
		/// Gets or sets whether equal adjacent values in this row or column merge.
		/// </summary>
		public bool AllowMerging {
			get { return GetFlag(RowColFlags.AllowMerging); }
			set { SetFlag(RowColFlags.AllowMerging, value); Invalidate(); }
		}
		public bool IsReadOnly {
			get { return GetFlag(RowColFlags.ReadOnly); }
			set { SetFlag(RowColFlags.ReadOnly, value); }
		}
		public CellStyle CellStyle { get; set; }
		public CellStyle HeaderCellStyle { get; set; }
		/// <summary>
		/// Gets or sets the alignment of the cells; null aligns numbers to the right.
		/// </summary>
		public HorizontalAlignment? HorizontalAlignment { get; set; }

		internal bool GetFlag(RowColFlags flag) {
			return (_flags & flag) != 0;
		}
		internal void SetFlag(RowColFlags flag, bool value) {
			_flags = value ? _flags | flag : _flags & ~flag;
		}
		// visible to the layout: the user's flag and, for rows, not inside a collapsed group
		internal virtual bool IsShown {
			get { return Visible; }
		}
		internal void OnSizeChanged() {
			if (_list != null) _list.OnItemSizeChanged();
		}
		internal void Invalidate() {
			var grid = Grid;
			if (grid != null) grid.Invalidate();
		}
	}

	/// <summary>
	/// A data, header or footer row. Bound rows read and write their DataItem; other rows keep
	/// their values per column.
	/// </summary>
	public class Row : RowCol {
		object _dataItem;
		Dictionary<Column, object> _values;
		internal bool _collapsed;	// hidden by a collapsed group above

		public Row() {
		}
		internal Row(object dataItem) {
			_dataItem = dataItem;
		}
		/// <summary>
		/// Gets the panel whose row collection holds this row.
		/// </summary>
		public GridPanel GridPanel {
			get { return _list != null ? _list.Panel : null; }
		}
		/// <summary>
		/// Gets the item this row is bound to (null for unbound and group rows).
		/// </summary>
		public object DataItem {
			get { return _dataItem; }
		}
		/// <summary>
		/// Gets or sets the row's selection flag (ListBox selection mode).
		/// </summary>
		public bool Selected {
			get { return GetFlag(RowColFlags.Selected); }
			set {
				SetFlag(RowColFlags.Selected, value);
				var panel = GridPanel;
				if (panel != null && _index > -1) {
					panel.Invalidate(new CellRange(_index, 0, _index, Math.Max(0, panel.Columns.Count - 1)));
					panel.Grid.RowHeaders.Invalidate(new CellRange(_index, 0, _index, Math.Max(0, panel.Grid.RowHeaders.Columns.Count - 1)));
				}
			}
		}
		/// <summary>
		/// Gets or sets the height of the row in pixels; a negative value uses the default.
		/// </summary>
		public double Height {
			get { return _size; }
			set { _size = value; OnSizeChanged(); }
		}
		public double ActualHeight {
			get { return _list != null ? _list.GetSize(this) : Math.Max(_size, 0); }
		}
		internal override bool IsShown {
			get { return Visible && !_collapsed; }
		}
		/// <summary>
		/// Gets or sets the value of the cell in the given column.
		/// </summary>
		public object this[Column col] {
			get {
				var pi = col.PropertyInfo;
				if (_dataItem != null && pi != null && pi.DeclaringType.IsInstanceOfType(_dataItem)) {
					return pi.GetValue(_dataItem, null);
				}
				object value;
				return _values != null && _values.TryGetValue(col, out value) ? value : null;
			}
			set {
				// a bound property only takes values of its own type; an unbound column with a
				// DataType converts what it can; group and footer rows keep values as given
				var pi = col.PropertyInfo;
				if (_dataItem != null && pi != null && pi.DeclaringType.IsInstanceOfType(_dataItem)) {
					if (pi.CanWrite && C1FlexGrid.TryChangeType(col, ref value)) pi.SetValue(_dataItem, value, null);
					return;
				}
				if (pi == null) C1FlexGrid.TryChangeType(col, ref value);
				if (value != null) {
					if (_values == null) _values = new Dictionary<Column, object>();
					_values[col] = value;
				} else if (_values != null) {
					_values.Remove(col);
				}
			}
		}
		/// <summary>
		/// Gets the value of a cell as display text (column converter or format, grid culture).
		/// </summary>
		public string GetDataFormatted(Column col) {
			var value = this[col];
			var grid = Grid;
			var culture = grid != null ? grid.GetCultureInfo() : CultureInfo.CurrentCulture;
			if (col.ValueConverter != null) {
				value = col.ValueConverter.Convert(value, typeof(string), col, culture);
			}
			var f = value as IFormattable;
			if (f != null && !string.IsNullOrEmpty(col.Format)) {
				return f.ToString(col.Format, culture);
			}
			return Convert.ToString(value, culture);
		}
		/// <summary>
		/// Redraws the row's cells after an edit was committed or cancelled, so they show the
		/// values (and validation state) now held by the item.
		/// </summary>
		internal void UpdateErrors() {
			var panel = GridPanel;
			if (panel != null && _index > -1) {
				panel.Invalidate(new CellRange(_index, 0, _index, Math.Max(0, panel.Columns.Count - 1)));
			}
		}
	}

	/// <summary>
	/// A group header row (from a CollectionViewGroup), or in tree mode a row of an item that
	/// has child items. Collapsing it hides the rows below it up to the next group of the same
	/// or an outer level.
	/// </summary>
	public class GroupRow : Row {
		object _group;
		int _level;
		bool _hasChildren, _isCollapsed;

		internal GroupRow(object group, object dataItem, int level, bool hasChildren) : base(dataItem) {
			_group = group;
			_level = level;
			_hasChildren = hasChildren;
		}
		/// <summary>
		/// Gets the CollectionViewGroup shown by this row (null in tree mode).
		/// </summary>
		public object Group {
			get { return _group; }
		}
		/// <summary>
		/// Gets the nesting depth (0 is the outermost level).
		/// </summary>
		public int Level {
			get { return _level; }
		}
		public bool HasChildren {
			get { return _hasChildren; }
		}
		public bool IsCollapsed {
			get { return _isCollapsed; }
			set {
				if (value != _isCollapsed) {
					_isCollapsed = value;
					var grid = Grid;
					if (grid != null) grid.UpdateRowVisibility();
				}
			}
		}
		internal void SetCollapsed(bool value) {
			_isCollapsed = value;
		}
	}

	/// <summary>
	/// A column; bound columns show one property of the items, unbound ones keep the values set
	/// through the grid.
	/// </summary>
	public class Column : RowCol {
		PropertyInfo _pi;
		string _propName, _format;
		Binding _binding;
		IValueConverter _converter;
		Aggregate _aggregate;

		public Column() {
		}
		internal Column(PropertyInfo pi) {
			_pi = pi;
			_propName = pi.Name;
			DataType = pi.PropertyType;
			IsReadOnly = !pi.CanWrite;
		}
		public GridLength Width {
			get { return _size < 0 ? GridLength.Auto : new GridLength(_size); }
			set { _size = value.IsAbsolute ? value.Value : -1; OnSizeChanged(); }
		}
		public double ActualWidth {
			get { return _list != null ? _list.GetSize(this) : Math.Max(_size, 0); }
		}
		public bool AllowSorting {
			get { return GetFlag(RowColFlags.AllowSorting); }
			set { SetFlag(RowColFlags.AllowSorting, value); }
		}
		public string Header { get; set; }
		public Type DataType { get; set; }
		public DataTemplate CellTemplate { get; set; }
		public DataTemplate CellEditingTemplate { get; set; }
		/// <summary>
		/// Gets or sets the display format, also the exact format when text is parsed to a date.
		/// </summary>
		public string Format {
			get { return _format; }
			set { _format = value; _binding = null; Invalidate(); }
		}
		/// <summary>
		/// Gets or sets the converter between values and display text (e.g. a ColumnValueConverter).
		/// </summary>
		public IValueConverter ValueConverter {
			get { return _converter; }
			set { _converter = value; _binding = null; Invalidate(); }
		}
		/// <summary>
		/// Gets or sets the aggregate shown for this column in group rows and column footers.
		/// </summary>
		public Aggregate GroupAggregate {
			get { return _aggregate; }
			set {
				_aggregate = value;
				var grid = Grid;
				if (grid != null) grid.SetAggregates(this);
			}
		}
		public PropertyInfo PropertyInfo {
			get { return _pi; }
		}
		/// <summary>
		/// Gets the name of the bound property (used for sorting).
		/// </summary>
		public string BoundPropertyName {
			get { return _propName; }
		}
		/// <summary>
		/// Gets the display binding to the item property, null for unbound columns. A column
		/// whose property has no setter gets a OneWay binding, which makes it read-only.
		/// </summary>
		public Binding Binding {
			get {
				if (_binding == null && _propName != null) {
					_binding = new Binding(_propName);
					if (_pi != null && !_pi.CanWrite) _binding.Mode = BindingMode.OneWay;
					_binding.Converter = _converter;
					_binding.ConverterParameter = this;
					if (!string.IsNullOrEmpty(_format)) _binding.StringFormat = "{0:" + _format + "}";
				}
				return _binding;
			}
		}
		public string GetHeader() {
			return Header ?? _propName ?? string.Empty;
		}
		/// <summary>
		/// Gets the two-way binding an editor uses; it is written back explicitly when the edit
		/// ends, and reports conversion errors so the editor stays open.
		/// </summary>
		internal Binding GetEditBinding(Row row) {
			if (_propName == null || row.DataItem == null) return null;
			var b = new Binding(_propName);
			b.Mode = BindingMode.TwoWay;
			b.Converter = _converter;
			b.ConverterParameter = this;
			b.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
			b.ValidatesOnExceptions = true;
			b.NotifyOnValidationError = true;
			return b;
		}
	}
}
