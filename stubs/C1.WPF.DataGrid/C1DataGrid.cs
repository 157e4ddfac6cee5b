// Stand-in for the outside data grid: it builds its rows (items, and a group row for each group of the
// view's GroupDescriptions) from its ItemsSource's collection view and draws them as plain text; it
// holds the members that the Excel export (C1.WPF.DataGrid.Excel) reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.WPF.DataGrid
{
    public enum DataGridRowType
    {
        Item,
        Group
    }

    [Flags]
    public enum DataGridGridLinesVisibility
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        All = Horizontal | Vertical
    }

    /// <summary>
    /// This stub draws the grid itself in OnRender, as single-line text with no editing or
    /// selection. C1DataGrid builds its rows and cells as templated elements that can be edited and
    /// selected.
    /// </summary>
    public class C1DataGrid : Control
    {
        public static readonly DependencyProperty HorizontalGridLinesBrushProperty = DependencyProperty.Register(
            "HorizontalGridLinesBrush", typeof(Brush), typeof(C1DataGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty VerticalGridLinesBrushProperty = DependencyProperty.Register(
            "VerticalGridLinesBrush", typeof(Brush), typeof(C1DataGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));

        IEnumerable _itemsSource;
        IList<DataGridRow> _shownRows = new List<DataGridRow>();

        public C1DataGrid()
        {
            Columns = new ObservableCollection<DataGridColumn>();
            Columns.CollectionChanged += (s, e) => InvalidateMeasure();
            RowHeight = new DataGridLength(24);
            IndentWidth = 16;
            ColumnHeaderHeight = 24;
            RowBackground = Brushes.White;
            AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(0xF0, 0xF4, 0xFA));
            RowForeground = AlternatingRowForeground = Brushes.Black;
            HeadersVisibility = DataGridHeadersVisibility.Column;
            GridLinesVisibility = DataGridGridLinesVisibility.All;
        }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set { _itemsSource = value; InvalidateMeasure(); }
        }

        public ObservableCollection<DataGridColumn> Columns { get; private set; }
        public DataGridLength RowHeight { get; set; }
        /// <summary>
        /// The frozen counts are stored but never read when this stub draws, so no rows or columns
        /// stay fixed; C1DataGrid freezes them.
        /// </summary>
        public int FrozenTopRowsCount { get; set; }
        public int FrozenColumnCount { get; set; }
        public double IndentWidth { get; set; }
        public double ColumnHeaderHeight { get; set; }
        public Brush RowBackground { get; set; }
        public Brush AlternatingRowBackground { get; set; }
        public Brush RowForeground { get; set; }
        public Brush AlternatingRowForeground { get; set; }
        public DataGridHeadersVisibility HeadersVisibility { get; set; }
        public DataGridGridLinesVisibility GridLinesVisibility { get; set; }
        /// <summary>
        /// RowStyle and CellStyle are only handed back by the row's getters, and this stub's
        /// drawing ignores them; C1DataGrid applies them to its row and cell presenters.
        /// </summary>
        public Style RowStyle { get; set; }
        public Style CellStyle { get; set; }

        public Brush HorizontalGridLinesBrush
        {
            get { return (Brush)GetValue(HorizontalGridLinesBrushProperty); }
            set { SetValue(HorizontalGridLinesBrushProperty, value); }
        }

        public Brush VerticalGridLinesBrush
        {
            get { return (Brush)GetValue(VerticalGridLinesBrushProperty); }
            set { SetValue(VerticalGridLinesBrushProperty, value); }
        }

        /// <summary>
        /// The rows in display order, built anew from the ItemsSource's default view: with grouping,
        /// each group gives a group row followed by its subgroups or items.
        /// </summary>
        public IList<DataGridRow> Rows
        {
            // This stub builds a new list on every read, so two reads give different row objects;
            // C1DataGrid keeps one rows collection.
            get
            {
                var rows = new List<DataGridRow>();
                var view = _itemsSource == null ? null : CollectionViewSource.GetDefaultView(_itemsSource);
                if (view != null && view.Groups != null)
                    AddGroups(rows, view.Groups, view.GroupDescriptions, 0);
                else if (view != null)
                    AddItems(rows, view);
                return rows;
            }
        }

        void AddGroups(List<DataGridRow> rows, IEnumerable groups, IList<GroupDescription> descriptions, int level)
        {
            var description = level < descriptions.Count ? descriptions[level] as PropertyGroupDescription : null;
            foreach (CollectionViewGroup group in groups)
            {
                rows.Add(new DataGridGroupRow(this, group, level, description == null ? null : description.PropertyName));
                if (group.IsBottomLevel)
                    AddItems(rows, group.Items);
                else
                    AddGroups(rows, group.Items, descriptions, level + 1);
            }
        }

        void AddItems(List<DataGridRow> rows, IEnumerable items)
        {
            int index = 0;
            foreach (var item in items)
                rows.Add(new DataGridRow(this, item, index++, DataGridRowType.Item));
        }

        #region ** plain drawing

        int GroupLevels
        {
            get
            {
                int levels = 0;
                foreach (var row in _shownRows)
                {
                    var groupRow = row as DataGridGroupRow;
                    if (groupRow != null)
                        levels = Math.Max(levels, groupRow.Level + 1);
                }
                return levels;
            }
        }

        double ShownRowHeight
        {
            get { return RowHeight.IsAbsolute ? RowHeight.Value : FontSize * 1.6; }
        }

        FormattedText Text(string text, Brush brush, double maxWidth)
        {
            var ft = new FormattedText(text ?? String.Empty, CultureInfo.CurrentCulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, brush ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            ft.MaxTextWidth = Math.Max(1, maxWidth);
            ft.MaxLineCount = 1;
            ft.Trimming = TextTrimming.CharacterEllipsis;
            return ft;
        }

        static string CellText(DataGridBoundColumn column, object value)
        {
            var formattable = value as IFormattable;
            if (formattable != null && !String.IsNullOrEmpty(column.Format))
                return formattable.ToString(column.Format, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Columns without a Width take the widest of their header and cell texts.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _shownRows = Rows;
            double width = GroupLevels * Math.Max(0, IndentWidth);
            foreach (var column in Columns)
            {
                if (column.Visibility != Visibility.Visible)
                    continue;
                double w = column.Width;
                if (double.IsNaN(w))
                {
                    w = Text(Convert.ToString(column.Header), null, 1000).WidthIncludingTrailingWhitespace;
                    var bound = column as DataGridBoundColumn;
                    foreach (var row in _shownRows)
                        if (bound != null && row.Type == DataGridRowType.Item)
                            w = Math.Max(w, Text(CellText(bound, bound.GetCellValue(row.DataItem)), null, 1000).WidthIncludingTrailingWhitespace);
                    w += 8;
                }
                column.ActualWidth = w;
                width += w;
            }
            bool headers = (HeadersVisibility & DataGridHeadersVisibility.Column) != 0;
            return new Size(width, (headers ? ColumnHeaderHeight : 0) + _shownRows.Count * ShownRowHeight);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double indent = Math.Max(0, IndentWidth), rowHeight = ShownRowHeight, y = 0;
            double left = GroupLevels * indent, right = left;
            foreach (var column in Columns)
                if (column.Visibility == Visibility.Visible)
                    right += column.ActualWidth;
            dc.DrawRectangle(Background ?? Brushes.White, null, new Rect(RenderSize));
            var hPen = (GridLinesVisibility & DataGridGridLinesVisibility.Horizontal) != 0 && HorizontalGridLinesBrush != null ? new Pen(HorizontalGridLinesBrush, 1) : null;
            var vPen = (GridLinesVisibility & DataGridGridLinesVisibility.Vertical) != 0 && VerticalGridLinesBrush != null ? new Pen(VerticalGridLinesBrush, 1) : null;

            if ((HeadersVisibility & DataGridHeadersVisibility.Column) != 0)
            {
                DrawCells(dc, null, left, y, ColumnHeaderHeight, Foreground, vPen);
                y += ColumnHeaderHeight;
            }
            foreach (var row in _shownRows)
            {
                var groupRow = row as DataGridGroupRow;
                if (groupRow != null)
                {
                    double x = groupRow.Level * indent;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(32, 0, 0, 0)), null, new Rect(x, y, Math.Max(0, right - x), rowHeight));
                    dc.DrawText(Text(groupRow.GetGroupText(), Foreground, Math.Max(1, RenderSize.Width - x - 4)), new Point(x + 4, y + 3));
                }
                else
                {
                    bool odd = row.LocalIndex % 2 == 1;
                    dc.DrawRectangle(odd ? AlternatingRowBackground : RowBackground, null, new Rect(left, y, right - left, rowHeight));
                    DrawCells(dc, row, left, y, rowHeight, odd ? AlternatingRowForeground : RowForeground, vPen);
                }
                y += rowHeight;
                if (hPen != null)
                    dc.DrawLine(hPen, new Point(left, y), new Point(right, y));
            }
        }

        /// <summary>
        /// Draws one line of cells: the headers when row is null, else the row's values.
        /// </summary>
        void DrawCells(DrawingContext dc, DataGridRow row, double x, double y, double height, Brush foreground, Pen vPen)
        {
            foreach (var column in Columns)
            {
                if (column.Visibility != Visibility.Visible)
                    continue;
                var bound = column as DataGridBoundColumn;
                object value = row == null ? column.Header : bound == null ? null : bound.GetCellValue(row.DataItem);
                var image = value as ImageSource;
                if (image != null)
                    dc.DrawImage(image, new Rect(x + 2, y + 2, Math.Max(0, column.ActualWidth - 4), Math.Max(0, height - 4)));
                else
                    dc.DrawText(Text(row == null ? Convert.ToString(value) : CellText(bound, value), foreground, column.ActualWidth - 6), new Point(x + 3, y + 3));
                x += column.ActualWidth;
                if (vPen != null)
                    dc.DrawLine(vPen, new Point(x, y), new Point(x, y + height));
            }
        }

        #endregion
    }

    public class DataGridColumn : DependencyObject
    {
        // The alignments are the FrameworkElement properties, so an alignment Setter in a cell or
        // header style is read as the column's alignment.
        public static readonly DependencyProperty HorizontalAlignmentProperty = FrameworkElement.HorizontalAlignmentProperty.AddOwner(typeof(DataGridColumn));
        public static readonly DependencyProperty VerticalAlignmentProperty = FrameworkElement.VerticalAlignmentProperty.AddOwner(typeof(DataGridColumn));

        public DataGridColumn()
        {
            Width = double.NaN;
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public object Header { get; set; }
        public Visibility Visibility { get; set; }
        /// <summary>Width in pixels; NaN sizes the column to its content when the grid is laid out.</summary>
        public double Width { get; set; }
        public double ActualWidth { get; internal set; }
        public Style CellStyle { get; set; }
        public Style HeaderStyle { get; set; }

        public Style GetColumnHeaderPresenterStyle()
        {
            return HeaderStyle;
        }
    }

    public class DataGridBoundColumn : DataGridColumn
    {
        /// <summary>
        /// TextWrapping is stored but unused here: each cell is drawn on one line with an ellipsis,
        /// while C1DataGrid wraps cell text when this is set to Wrap.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = TextBlock.TextWrappingProperty.AddOwner(typeof(DataGridBoundColumn));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public Binding Binding { get; set; }
        /// <summary>.NET format string for the cell values.</summary>
        public string Format { get; set; }

        /// <summary>
        /// The typed value that Binding gives for the data item (its path and converter).
        /// </summary>
        public object GetCellValue(object dataItem)
        {
            if (Binding == null || dataItem == null)
                return null;
            var reader = new ValueReader();
            BindingOperations.SetBinding(reader, ValueReader.ValueProperty, new Binding
            {
                Path = Binding.Path,
                Converter = Binding.Converter,
                ConverterParameter = Binding.ConverterParameter,
                ConverterCulture = Binding.ConverterCulture,
                Source = dataItem,
                Mode = BindingMode.OneTime
            });
            return reader.GetValue(ValueReader.ValueProperty);
        }

        sealed class ValueReader : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueReader));
        }
    }

    public class DataGridRow
    {
        readonly C1DataGrid _grid;

        internal DataGridRow(C1DataGrid grid, object dataItem, int localIndex, DataGridRowType type)
        {
            _grid = grid;
            DataItem = dataItem;
            LocalIndex = localIndex;
            Type = type;
        }

        public DataGridRowType Type { get; private set; }
        /// <summary>Index of the row among the items of its innermost group (or of the whole list).</summary>
        public int LocalIndex { get; private set; }
        public object DataItem { get; private set; }

        public Style GetCellPresenterStyle(DataGridColumn column)
        {
            return column.CellStyle ?? _grid.CellStyle;
        }

        public Style GetRowPresenterStyle()
        {
            return _grid.RowStyle;
        }
    }

    public class DataGridGroupRow : DataGridRow
    {
        readonly string _propertyName;

        internal DataGridGroupRow(C1DataGrid grid, CollectionViewGroup group, int level, string propertyName)
            : base(grid, group, 0, DataGridRowType.Group)
        {
            Level = level;
            _propertyName = propertyName;
        }

        /// <summary>0-based depth of the group.</summary>
        public int Level { get; private set; }

        /// <summary>Caption such as "Category: Fruit (3 items)".</summary>
        public string GetGroupText()
        {
            var group = (CollectionViewGroup)DataItem;
            return (_propertyName == null ? String.Empty : _propertyName + ": ")
                + Convert.ToString(group.Name, CultureInfo.CurrentCulture)
                + " (" + group.ItemCount + (group.ItemCount == 1 ? " item)" : " items)");
        }
    }
}
