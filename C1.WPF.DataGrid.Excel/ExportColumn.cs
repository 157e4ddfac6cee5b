using System;
using System.Windows.Controls;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// A grid column as the export sees it: its header text and the value it shows for a row.
	/// </summary>
	internal class ExportColumn
	{
		public ExportColumn(DataGridColumn gridColumn)
		{
			GridColumn = gridColumn;
		}

		public DataGridColumn GridColumn { get; private set; }

		/// <summary>
		/// A header given as a TextBlock or a content control gives its text or content.
		/// </summary>
		public string GetHeaderText()
		{
			object header = GridColumn.Header;
			var textBlock = header as TextBlock;
			if (textBlock != null)
				return textBlock.Text;
			var content = header as ContentControl;
			if (content != null)
				header = content.Content;
			return header == null ? String.Empty : header.ToString();
		}

		/// <summary>
		/// The raw typed value of a bound column for the row's data item; other columns show no
		/// value.
		/// </summary>
		public object GetValue(DataGridRow row)
		{
			var boundColumn = GridColumn as DataGridBoundColumn;
			return boundColumn == null || row == null ? null : boundColumn.GetCellValue(row.DataItem);
		}
	}
}
