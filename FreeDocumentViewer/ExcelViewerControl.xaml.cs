using System;
using System.Globalization;
using System.Windows.Controls;
using C1.WPF.Excel;
using C1.WPF.FlexGrid;
using ExcelGrid;

namespace FreeDocumentViewer
{
    public partial class excelviewercontrol : UserControl
    {
        /// <summary>Shows the cells of the book's first sheet, a grid row per sheet row.</summary>
        public excelviewercontrol(string file)
        {
            InitializeComponent();
            C1XLBook book = new C1XLBook();
            book.Load(file);
            XLSheet sheet = book.Sheets[0];
            for (int c = 0; c < sheet.Columns.Count; c++)
                c1FlexGrid1.Columns.Add(new Column());
            for (int r = 0; r < sheet.Rows.Count; r++)
            {
                c1FlexGrid1.Rows.Add(new Row());
                for (int c = 0; c < sheet.Columns.Count; c++)
                {
                    // An error cell holds an exception whose message is the error text, such as "#N/A";
                    // a value in a number format other than General shows as that format gives it.
                    XLCell cell = sheet[r, c];
                    object value = cell.Value;
                    string format = cell.Style == null || string.Equals(cell.Style.Format, "General", StringComparison.OrdinalIgnoreCase)
                        ? null : XLStyle.FormatXLToDotNet(cell.Style.Format);
                    if (value is Exception)
                        value = ((Exception)value).Message;
                    else if (!string.IsNullOrEmpty(format) && value is IFormattable)
                        value = ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);
                    c1FlexGrid1[r, c] = value;
                }
            }
            ColorSchemeManager.ApplyColorScheme(c1FlexGrid1, ColorScheme.Blue);
        }
    }
}
