namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// File formats that DataGridExtensions.Save can write.
	/// </summary>
	public enum FileFormat
	{
		/// <summary>Excel 97-2003 workbook (BIFF8).</summary>
		Xls,
		/// <summary>Excel 2007 and later workbook (Office Open XML).</summary>
		Xlsx
	}

	/// <summary>
	/// Excel file format written by an ExcelSaveOptions export.
	/// </summary>
	public enum ExcelFileFormat
	{
		Xls,
		Xlsx
	}
}
