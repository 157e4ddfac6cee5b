using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel
{
	// .xls (BIFF8) saving and loading, in an OLE2 compound file ("Workbook" stream).
	public partial class C1XLBook
	{
		// EXTERNNAME entries (add-in functions of formulas)
		internal List<BiffExtName> _extNames = new List<BiffExtName>();
		// while loading: the sheet of each EXTERNSHEET entry (-1 for other books)
		internal List<int> _xti = new List<int>();

		void SaveXls(Stream stream)
		{
			new XlsWriter(this).Write(stream);
		}

		void LoadXls(Stream stream)
		{
			new XlsReader(this).Read(stream);
		}
	}
}
