using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Walks the grid's rows in display order, group rows included, and tells which columns,
	/// headers and grid lines the grid shows.
	/// </summary>
	internal class ExportSourceContext
	{
		readonly IList<DataGridRow> _rows;
		int _index = -1;

		public ExportSourceContext(C1DataGrid dataGrid, SaveOptions options)
		{
			DataGrid = dataGrid;
			_rows = dataGrid.Rows;
			foreach (var row in _rows)
			{
				var groupRow = row as DataGridGroupRow;
				if (groupRow != null)
					GroupCount = Math.Max(GroupCount, groupRow.Level + 1);
			}
			ExportColumns = new List<ExportColumn>();
			foreach (var column in dataGrid.Columns)
			{
				if (column.Visibility == Visibility.Visible)
					ExportColumns.Add(new ExportColumn(column));
			}
			ShowColumnHeaders = (dataGrid.HeadersVisibility & DataGridHeadersVisibility.Column) != 0;
			ShowHorzGridLines = (dataGrid.GridLinesVisibility & DataGridGridLinesVisibility.Horizontal) != 0;
			ShowVertGridLines = (dataGrid.GridLinesVisibility & DataGridGridLinesVisibility.Vertical) != 0;
			SubstrateBrush = dataGrid.Background;
		}

		public C1DataGrid DataGrid { get; private set; }

		/// <summary>Number of grouping levels (0 when the grid is not grouped).</summary>
		public int GroupCount { get; private set; }

		public IList<ExportColumn> ExportColumns { get; private set; }
		public bool ShowColumnHeaders { get; private set; }
		public bool ShowHorzGridLines { get; private set; }
		public bool ShowVertGridLines { get; private set; }

		/// <summary>The grid's background, seen behind the rows.</summary>
		public Brush SubstrateBrush { get; private set; }

		public bool MoveNext()
		{
			if (_index < _rows.Count)
				_index++;
			return _index < _rows.Count;
		}

		public DataGridRow CurrentRow
		{
			get { return _index >= 0 && _index < _rows.Count ? _rows[_index] : null; }
		}

		/// <summary>The current row when it is a group row, else null.</summary>
		public DataGridGroupRow CurrentAsGroupRow
		{
			get { return CurrentRow as DataGridGroupRow; }
		}
	}

	/// <summary>
	/// The source context of an Excel export.
	/// </summary>
	internal class ExcelSourceContext : ExportSourceContext
	{
		public ExcelSourceContext(C1DataGrid dataGrid, ExcelSaveOptions options)
			: base(dataGrid, options)
		{
		}
	}
}
