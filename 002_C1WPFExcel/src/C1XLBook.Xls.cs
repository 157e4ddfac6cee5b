using System;
using System.IO;

namespace C1.WPF.Excel
{
	// .xls (BIFF8) saving and loading. This is the one place where .xls plugs in: the .xls code
	// replaces this file with its own SaveXls/LoadXls.
	public partial class C1XLBook
	{
		void SaveXls(Stream stream)
		{
			throw new NotSupportedException(GetString(".xls files are not supported yet."));
		}

		void LoadXls(Stream stream)
		{
			throw new NotSupportedException(GetString(".xls files are not supported yet."));
		}
	}
}
