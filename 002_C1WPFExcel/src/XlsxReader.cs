using System;
using System.IO;

namespace C1.WPF.Excel
{
	// Reads a book from an Office Open XML spreadsheet (.xlsx). (in progress)
	internal class XlsxReader
	{
		C1XLBook _book;

		internal XlsxReader(C1XLBook book)
		{
			_book = book;
		}

		internal void Read(Stream stream)
		{
			throw new NotImplementedException(".xlsx reading is being written");
		}
	}
}
