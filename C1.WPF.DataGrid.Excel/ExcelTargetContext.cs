using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Where the export writes next: the sheet, the first column and the current row, the number
	/// of indent columns ahead of the content and the group level being written.
	/// </summary>
	internal class ExcelTargetContext
	{
		public XLSheet Sheet { get; set; }
		public int HorzOffset { get; set; }
		public int VertOffset { get; set; }
		public int ContentIndent { get; set; }
		public int GroupLevel { get; set; }
	}
}
