using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents an Excel workbook: its sheets, defined names, fonts, number formats and styles.
	/// It is saved to and loaded from .xlsx (Office Open XML) and .xls (BIFF8) files.
	/// </summary>
	/// <remarks>A new book holds one empty sheet.</remarks>
	public partial class C1XLBook
	{
		// XF styles: a style's position is its XF index (parent XF of other styles)
		internal List<XLStyle> _styles = new List<XLStyle>();
		// FONT table: a font's position is its BIFF font index
		internal List<XLFont> _fonts = new List<XLFont>();
		internal XLFont _defaultFont;
		// number formats by id; ids below 50 are the built-in ones
		internal XLFormatTable _formats = new XLFormatTable();
		XLSheetCollection _sheets;
		XLNamedRangeCollection _namedRanges = new XLNamedRangeCollection();

		/// <summary>
		/// Initializes a new book with one empty sheet.
		/// </summary>
		public C1XLBook()
		{
			_sheets = new XLSheetCollection(this);
			Clear();
		}

		/// <summary>Gets the sheets of this book.</summary>
		public XLSheetCollection Sheets { get { return _sheets; } }
		/// <summary>Gets the defined names of this book.</summary>
		public XLNamedRangeCollection NamedRanges { get { return _namedRanges; } }

		/// <summary>Gets or sets the font of cells with no font of their own.</summary>
		public XLFont DefaultFont
		{
			get { return _defaultFont ?? (_defaultFont = new XLFont("Arial", 10)); }
			set { _defaultFont = value; }
		}

		// Message texts are shown as they are written.
		internal static string GetString(string text)
		{
			return text;
		}

		// Back to a new book's state: one empty sheet, built-in formats, no styles or fonts.
		internal void Clear()
		{
			_sheets.Clear();
			_namedRanges.Clear();
			_styles.Clear();
			_fonts.Clear();
			_defaultFont = null;
			_formats.Reset();
			_sheets.Add("Sheet1");
		}

		/// <summary>
		/// Saves the book to a file; the format follows the extension (.xls is BIFF8, any other Open XML).
		/// The file is opened for reading too, as the .xls container's writer reads back what it wrote.
		/// </summary>
		public void Save(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
				Save(stream, FormatFromFileName(fileName));
		}

		/// <summary>
		/// Saves the book to a stream in the given format.
		/// </summary>
		public void Save(Stream stream, XLFileFormat format)
		{
			if (format == XLFileFormat.OpenXml)
				new XlsxWriter(this).Write(stream);
			else
				SaveXls(stream);
		}

		/// <summary>
		/// Loads the book from a file; the format follows the extension (.xls is BIFF8, any other Open XML).
		/// </summary>
		public void Load(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				Load(stream, FormatFromFileName(fileName));
		}

		/// <summary>
		/// Loads the book from a stream in the given format, replacing its content.
		/// </summary>
		public void Load(Stream stream, XLFileFormat format)
		{
			Clear();
			_sheets.Clear();
			if (format == XLFileFormat.OpenXml)
				new XlsxReader(this).Read(stream);
			else
				LoadXls(stream);
			if (_sheets.Count == 0)
				_sheets.Add("Sheet1");
		}

		static XLFileFormat FormatFromFileName(string fileName)
		{
			return string.Equals(Path.GetExtension(fileName), ".xls", StringComparison.OrdinalIgnoreCase)
				? XLFileFormat.Biff8
				: XLFileFormat.OpenXml;
		}

		// Loaders add sheets in file order.
		internal XLSheet AddSheet(string name)
		{
			return _sheets.Add(name);
		}
	}

	// Number formats by id. Unknown ids read as the General format (empty) rather than throwing,
	// as files may name ids they do not define.
	internal class XLFormatTable : Dictionary<short, string>
	{
		// built-in formats that are the same in every locale (ECMA-376 part 1, 18.8.30)
		static readonly string[] _builtIn =
		{
			"", "0", "0.00", "#,##0", "#,##0.00", null, null, null, null, "0%",
			"0.00%", "0.00E+00", "# ?/?", "# ??/??", "mm-dd-yy", "d-mmm-yy", "d-mmm", "mmm-yy", "h:mm AM/PM", "h:mm:ss AM/PM",
			"h:mm", "h:mm:ss", "m/d/yy h:mm", null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, "#,##0 ;(#,##0)", "#,##0 ;[Red](#,##0)", "#,##0.00;(#,##0.00)",
			"#,##0.00;[Red](#,##0.00)", null, null, null, null, "mm:ss", "[h]:mm:ss", "mmss.0", "##0.0E+0", "@",
		};

		public new string this[short id]
		{
			get
			{
				string fmt;
				return TryGetValue(id, out fmt) ? fmt : string.Empty;
			}
			set { base[id] = value; }
		}

		internal void Reset()
		{
			Clear();
			for (short id = 0; id < _builtIn.Length; id++)
				if (_builtIn[id] != null)
					base[id] = _builtIn[id];
		}

		// Built-in format string of an id, or null.
		internal static string BuiltIn(int id)
		{
			return id >= 0 && id < _builtIn.Length ? _builtIn[id] : null;
		}

		// Id of a built-in format string, or -1.
		internal static int BuiltInId(string fmt)
		{
			return string.IsNullOrEmpty(fmt) ? 0 : Array.IndexOf(_builtIn, fmt);
		}
	}
}
