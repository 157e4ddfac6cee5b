/*
 * Extension methods that save a C1DataGrid to Excel. The format-based overloads pick an
 * ExcelSaveOptions for Xls or Xlsx. The option-based overloads let the options create an exporter
 * and run it, either on a stream or on a file.
 */
using C1.WPF.DataGrid;
using System;
using System.IO;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// DataGrid-specific helpers for common operations.
	/// </summary>
	public static class DataGridExtensions
	{
        /// <summary>
        /// Only Xls and Xlsx are handled; any other FileFormat value writes nothing to the stream.
        /// </summary>
        public static void Save(this C1DataGrid datagrid, Stream stream, FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Xls:
                    datagrid.Save(stream, new ExcelSaveOptions() { FileFormat = ExcelFileFormat.Xls });
                    break;
                case FileFormat.Xlsx:
                    datagrid.Save(stream, new ExcelSaveOptions() { FileFormat = ExcelFileFormat.Xlsx });
                    break;
            }
        }

        public static void Save(this C1DataGrid datagrid, String fileName, FileFormat format)
        {
			// FileMode.Create overwrites an existing file. The stream is disposed when the save
			// returns or throws.
			using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                datagrid.Save(stream, format);
            }
        }

        public static void Save(this C1DataGrid datagrid, Stream stream, ExcelSaveOptions options)
        {
            // A null options argument falls back to a default ExcelSaveOptions.
            if (options == null)
            {
                options = new ExcelSaveOptions();
            }
            ExporterBase exporter = options.CreateExporter(datagrid);
            exporter.Export(stream);
        }

        public static void Save(this C1DataGrid datagrid, String fileName, ExcelSaveOptions options)
        {
            if (options == null)
            {
                options = new ExcelSaveOptions();
            }
            ExporterBase exporter = options.CreateExporter(datagrid);
            exporter.Export(fileName);
        }
	}
}
