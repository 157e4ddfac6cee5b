using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Options of an export to an Excel workbook.
	/// </summary>
	public class ExcelSaveOptions : SaveOptions
	{
		/// <summary>
		/// The defaults write .xlsx with expanded collapsible groups, the grid's row heights and
		/// column widths, and images.
		/// </summary>
		public ExcelSaveOptions()
		{
			FileFormat = ExcelFileFormat.Xlsx;
			CollapsibleGroups = true;
			CollapsedGroupLevel = -1;
			KeepRowHeights = true;
			KeepColumnWidths = true;
			SaveImages = true;
		}

		public ExcelFileFormat FileFormat { get; set; }

		/// <summary>Writes outline levels so that Excel can collapse the groups.</summary>
		public bool CollapsibleGroups { get; set; }

		/// <summary>Groups deeper than this level are written collapsed; a negative value leaves all expanded.</summary>
		public int CollapsedGroupLevel { get; set; }

		public bool KeepRowHeights { get; set; }
		public bool KeepColumnWidths { get; set; }
		public bool SaveImages { get; set; }

		internal XLFileFormat NativeFileFormat
		{
			get { return FileFormat == ExcelFileFormat.Xls ? XLFileFormat.Biff8 : XLFileFormat.OpenXml; }
		}

		internal override ExporterBase CreateExporter(C1DataGrid dataGrid)
		{
			return new ExcelExporter(dataGrid, this);
		}
	}
}
