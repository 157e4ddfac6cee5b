using System;
using System.IO;

namespace C1.WPF.Excel
{
	// Writes a book as an Office Open XML spreadsheet (.xlsx). (in progress)
	internal class XlsxWriter
	{
		C1XLBook _book;

		internal XlsxWriter(C1XLBook book)
		{
			_book = book;
		}

		internal void Write(Stream stream)
		{
			throw new NotImplementedException(".xlsx writing is being written");
		}
	}
}
