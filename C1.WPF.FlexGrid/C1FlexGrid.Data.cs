using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF.FlexGrid {
	// data binding, grouping, sorting and aggregates
	public partial class C1FlexGrid {
		ICollectionView _view;
		Type _itemType;

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(C1FlexGrid),
			new PropertyMetadata(null, (d, e) => ((C1FlexGrid)d).BindView()));
		public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(C1FlexGrid),
			new PropertyMetadata(true));
		public static readonly DependencyProperty ChildItemsPathProperty = DependencyProperty.Register("ChildItemsPath", typeof(string), typeof(C1FlexGrid),
			new PropertyMetadata(null, (d, e) => ((C1FlexGrid)d).BindView()));

		/// <summary>
		/// Gets or sets the items shown, one row each; the rows follow the collection view of the
		/// source (sorting, grouping, filtering).
		/// </summary>
		public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
		/// <summary>
		/// Gets or sets whether setting ItemsSource creates a column per public property of the items.
		/// </summary>
		public bool AutoGenerateColumns { get { return (bool)GetValue(AutoGenerateColumnsProperty); } set { SetValue(AutoGenerateColumnsProperty, value); } }
		/// <summary>
		/// Gets or sets the name of the property that holds an item's child items (tree mode).
		/// </summary>
		public string ChildItemsPath { get { return (string)GetValue(ChildItemsPathProperty); } set { SetValue(ChildItemsPathProperty, value); } }
		/// <summary>
		/// Gets the collection view over ItemsSource.
		/// </summary>
		public ICollectionView CollectionView {
			get { return _view; }
		}

		void BindView() {
			var source = ItemsSource;
			if (_view != null) _view.CollectionChanged -= View_CollectionChanged;
			_view = source == null ? null : source as ICollectionView ?? CollectionViewSource.GetDefaultView(source);
			if (_view != null) _view.CollectionChanged += View_CollectionChanged;
			_itemType = GetItemType(source);
			if (AutoGenerateColumns) {
				var cols = new List<Column>();
				if (_itemType != null) {
					foreach (var pi in _itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
						if (pi.CanRead && pi.GetIndexParameters().Length == 0 && pi.Name != ChildItemsPath) {
							cols.Add(new Column(pi));
						}
					}
				}
				Columns.Reset(cols);
			}
			BuildRows();
		}
		static Type GetItemType(IEnumerable source) {
			if (source == null) return null;
			foreach (var t in source.GetType().GetInterfaces()) {
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>) && t.GetGenericArguments()[0] != typeof(object)) {
					return t.GetGenericArguments()[0];
				}
			}
			foreach (var item in source) {
				if (item != null) return item.GetType();
			}
			return null;
		}
		void View_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			BuildRows();
		}
		/// <summary>
		/// Rebuilds the rows from the view: group rows (from the view's groups) followed by their
		/// items, or in tree mode a row per item followed by its children.
		/// </summary>
		void BuildRows() {
			var rows = new List<Row>();
			if (_view != null) {
				var cpi = GetChildItemsPropertyInfo();
				if (_view.Groups != null && _view.Groups.Count > 0) {
					AddGroups(rows, _view.Groups, 0);
				} else {
					foreach (var item in _view) AddItem(rows, item, 0, cpi);
				}
			}
			Rows.Reset(rows);
			foreach (var col in Columns) {
				UpdateFooterAggregates(col);
			}
			Invalidate();
		}
		static void AddGroups(List<Row> rows, IEnumerable groups, int level) {
			foreach (var obj in groups) {
				var g = obj as CollectionViewGroup;
				if (g == null) {
					rows.Add(new Row(obj));
					continue;
				}
				rows.Add(new GroupRow(g, null, level, g.ItemCount > 0));
				if (g.IsBottomLevel) {
					foreach (var item in g.Items) rows.Add(new Row(item));
				} else {
					AddGroups(rows, g.Items, level + 1);
				}
			}
		}
		static void AddItem(List<Row> rows, object item, int level, PropertyInfo cpi) {
			if (cpi == null || item == null || !cpi.DeclaringType.IsInstanceOfType(item)) {
				rows.Add(new Row(item));
				return;
			}
			var children = cpi.GetValue(item, null) as IEnumerable;
			bool hasChildren = children != null && children.GetEnumerator().MoveNext();
			rows.Add(new GroupRow(null, item, level, hasChildren));
			if (hasChildren) {
				foreach (var child in children) AddItem(rows, child, level + 1, cpi);
			}
		}
		internal PropertyInfo GetChildItemsPropertyInfo() {
			var path = ChildItemsPath;
			return string.IsNullOrEmpty(path) || _itemType == null ? null : _itemType.GetProperty(path);
		}

		/// <summary>
		/// Collapses every group row of the given level or deeper and expands the outer ones.
		/// </summary>
		public void CollapseGroupsToLevel(int level) {
			foreach (var row in Rows) {
				var gr = row as GroupRow;
				if (gr != null) gr.SetCollapsed(gr.Level >= level);
			}
			UpdateRowVisibility();
		}
		/// <summary>
		/// Hides the rows below collapsed group rows (up to the next group of the same or an
		/// outer level) and shows the others.
		/// </summary>
		internal void UpdateRowVisibility() {
			int collapsedLevel = -1;
			foreach (var row in Rows) {
				var gr = row as GroupRow;
				if (gr != null && collapsedLevel > -1 && gr.Level <= collapsedLevel) collapsedLevel = -1;
				row._collapsed = collapsedLevel > -1;
				if (gr != null && collapsedLevel < 0 && gr.IsCollapsed) collapsedLevel = gr.Level;
			}
			Rows.OnSizeChanged();
			// the layout drops the hidden rows; the group rows are redrawn for their glyphs
			for (int r = 0; r < Rows.Count; r++) {
				if (Rows[r] is GroupRow) _cells.Invalidate(new CellRange(r, 0, r, Math.Max(0, Columns.Count - 1)));
			}
		}

		/// <summary>
		/// Gets the sort direction of a column from the view's SortDescriptions, or null.
		/// </summary>
		public ListSortDirection? GetColumnSort(int col) {
			var name = col > -1 && col < Columns.Count ? Columns[col].BoundPropertyName : null;
			if (_view != null && name != null) {
				foreach (var sd in _view.SortDescriptions) {
					if (sd.PropertyName == name) return sd.Direction;
				}
			}
			return null;
		}

		/// <summary>
		/// The culture for parsing and formatting: the grid's Language when it was set, else the
		/// current culture.
		/// </summary>
		internal CultureInfo GetCultureInfo() {
			var source = DependencyPropertyHelper.GetValueSource(this, LanguageProperty).BaseValueSource;
			return source == BaseValueSource.Default ? CultureInfo.CurrentCulture : Language.GetSpecificCulture();
		}
		internal static bool IsNumeric(Type t) {
			t = Nullable.GetUnderlyingType(t) ?? t;
			switch (Type.GetTypeCode(t)) {
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
					return !t.IsEnum;
			}
			return false;
		}
		/// <summary>
		/// Converts a value to the column's DataType (nullable aware, grid culture); returns false
		/// and leaves the value alone when it cannot be converted.
		/// </summary>
		internal static bool TryChangeType(Column col, ref object value) {
			var type = col.DataType;
			if (type == null || type == typeof(object) || value == null || type.IsInstanceOfType(value)) return true;
			var t = Nullable.GetUnderlyingType(type) ?? type;
			if (value as string == string.Empty && t != typeof(string)) {
				if (t.IsValueType && t == type) return false;
				value = null;
				return true;
			}
			var grid = col.Grid;
			var culture = grid != null ? grid.GetCultureInfo() : CultureInfo.CurrentCulture;
			try {
				value = t.IsEnum ? Enum.Parse(t, value.ToString(), true) : Convert.ChangeType(value, t, culture);
				return true;
			} catch (Exception) {
				return false;
			}
		}
		/// <summary>
		/// Turns numeric text into a number (double); anything else is returned unchanged.
		/// </summary>
		internal object StringToNumber(object value) {
			var s = value as string;
			double d;
			if (s != null && double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, GetCultureInfo(), out d)) {
				return d;
			}
			return value;
		}

		/// <summary>
		/// Whether a cell counts for aggregates: data rows (group captions do not, tree rows do)
		/// that the user did not hide.
		/// </summary>
		internal bool IncludeInAggregate(Row row, Column col) {
			return (!(row is GroupRow) || row.DataItem != null) && row.Visible;
		}
		/// <summary>
		/// Recomputes a column's aggregate in the group rows (over each group's rows) and the
		/// column footers (over all rows).
		/// </summary>
		internal void UpdateFooterAggregates(Column col) {
			if (col.GroupAggregate != Aggregate.None) SetAggregates(col);
		}
		// writes the column's aggregates, or clears them when it has none
		internal void SetAggregates(Column col) {
			int c = col.Index;
			if (c < 0 || col.Grid != this) return;
			var agg = col.GroupAggregate;
			for (int r = 0; r < Rows.Count; r++) {
				var gr = Rows[r] as GroupRow;
				if (gr != null && gr.DataItem == null) {
					int end = r + 1;
					while (end < Rows.Count && !(Rows[end] is GroupRow && ((GroupRow)Rows[end]).Level <= gr.Level)) end++;
					gr[col] = agg == Aggregate.None || end == r + 1 ? null : (object)Tally.GetValue(this, agg, new CellRange(r + 1, c, end - 1, c));
				}
			}
			foreach (var row in _colFtr.Rows) {
				row[col] = agg == Aggregate.None ? null : (object)Tally.GetValue(this, agg, new CellRange(0, c, Rows.Count - 1, c));
			}
			_cells.Invalidate();
			_colFtr.Invalidate();
		}

		// default group caption: "name (n items)"
		class GroupHeaderTextConverter : IValueConverter {
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
				var g = value as CollectionViewGroup;
				return g == null ? value : string.Format(culture, "{0} ({1} items)", g.Name, g.ItemCount);
			}
			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
				throw new NotSupportedException();
			}
		}
	}
}
