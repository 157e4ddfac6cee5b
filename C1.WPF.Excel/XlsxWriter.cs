/*
 * Write seeds each style table with the entries the format reserves, then streams every sheet
 * through an XmlWriter. Writing a cell registers its text in the shared string list and its style
 * in the font, fill, border and cell format tables, and pulls pictures out into a per-sheet
 * drawing whose PNG parts are numbered across the book. Shared strings and styles are written only
 * after every sheet, because the sheets fill those tables; the workbook, its relationships and the
 * content types, which also grow in the sheet loop, come last. Everything goes into one zip
 * created over the caller's stream, which stays open afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace C1.WPF.Excel
{
	// Writes a book as an Office Open XML spreadsheet (.xlsx): a zip package holding the
	// workbook, one part per sheet, the shared strings, the styles (number formats, fonts,
	// fills, borders and cell formats, each written once) and a drawing with its pictures for
	// each sheet that has pictures.
	internal class XlsxWriter
	{
		internal static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
		internal static readonly XNamespace Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		internal static readonly XNamespace PkgRel = "http://schemas.openxmlformats.org/package/2006/relationships";
		static readonly XNamespace PkgTypes = "http://schemas.openxmlformats.org/package/2006/content-types";
		internal static readonly XNamespace Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
		internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
		/// <summary>
		/// Prefix of every relationship type; Relationship appends the short name, e.g.
		/// "worksheet".
		/// </summary>
		internal const string RelTypes = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
		/// <summary>
		/// Prefix of the content types in overrides; Override appends the rest.
		/// </summary>
		const string ContentTypes = "application/vnd.openxmlformats-officedocument.";
		// border line names by XLLineStyleEnum value
		internal static readonly string[] LineStyles = { "none", "thin", "medium", "dashed", "dotted", "thick", "double", "hair",
			"mediumDashed", "dashDot", "mediumDashDot", "dashDotDot", "mediumDashDotDot", "slantDashDot" };
		// alignment names by XLAlignHorzEnum / XLAlignVertEnum value
		internal static readonly string[] HorzAligns = { "general", "left", "center", "right", "fill", "justify", "centerContinuous" };
		internal static readonly string[] VertAligns = { "top", "center", "bottom", "justify" };
		// texts of error values (an error value is an exception with such a message)
		static readonly string[] ErrorTexts = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };
		// a column width unit is a maximum digit width (7 pixels of the default font), 105 twips
		internal const double TwipsPerWidth = 105;
		// EMUs (drawing units) per twip
		internal const int EmuPerTwip = 635;

		C1XLBook _book;
		/// <summary>
		/// Set by Write for the length of its using block; every part is created through it.
		/// </summary>
		ZipArchive _zip;
		/// <summary>
		/// Shared strings in order of first use; a cell's "s" value is a position here.
		/// </summary>
		List<string> _strings = new List<string>();
		/// <summary>
		/// Reverse lookup of _strings, so each text is stored once.
		/// </summary>
		Dictionary<string, int> _stringIds = new Dictionary<string, int>();
		/// <summary>
		/// Custom number format codes with the ids given to them, starting at 164.
		/// </summary>
		Dictionary<string, int> _numFmts = new Dictionary<string, int>();
		/// <summary>
		/// Entry 0 of each table is the default seeded by Write, so a style that adds an equal
		/// entry gets index 0 back.
		/// </summary>
		Table _fonts = new Table(), _fills = new Table(), _borders = new Table(), _xfs = new Table();
		// cell format of each style object already seen (the exporter makes one per cell)
		Dictionary<XLStyle, int> _styleXfs = new Dictionary<XLStyle, int>(ReferenceEqualityComparer.Instance);
		/// <summary>
		/// Counts images over all sheets, so names in xl/media never repeat.
		/// </summary>
		int _images;

		// Entries of a styles.xml table, each written once: the position of an equal entry is reused.
		class Table
		{
			internal List<XElement> Items = new List<XElement>();
			Dictionary<string, int> _ids = new Dictionary<string, int>();

			internal int Add(XElement item)
			{
				// The key is the element's unformatted XML, so two entries share an id only when
				// their names, attribute order and values, and children match; adding the same
				// font twice returns the same id.
				var key = item.ToString(SaveOptions.DisableFormatting);
				int id;
				if (!_ids.TryGetValue(key, out id))
				{
					// A new entry gets the next position, which is the id styles.xml refers to.
					_ids[key] = id = Items.Count;
					Items.Add(item);
				}
				return id;
			}
		}

		internal XlsxWriter(C1XLBook book)
		{
			_book = book;
		}

		internal void Write(Stream stream)
		{
			// the defaults every package starts with: font 0 is the book's default font, fill 1
			// is the gray125 pattern the format reserves, cell format 0 is the default style
			_fonts.Add(FontElement(_book.DefaultFont));
			// Both fills are added before any style, so CellFormat's own fills get ids from 2 and
			// fillId 0 means no fill.
			_fills.Add(new XElement(Main + "fill", new XElement(Main + "patternFill", new XAttribute("patternType", "none"))));
			_fills.Add(new XElement(Main + "fill", new XElement(Main + "patternFill", new XAttribute("patternType", "gray125"))));
			// The border of a null style has empty sides, the same element a style without borders
			// produces, so both get border 0.
			_borders.Add(BorderElement(null));
			// Format 0 points at the defaults above; cells that use it carry no s attribute.
			_xfs.Add(new XElement(Main + "xf", new XAttribute("numFmtId", 0), new XAttribute("fontId", 0),
				new XAttribute("fillId", 0), new XAttribute("borderId", 0), new XAttribute("xfId", 0)));

			// The third argument leaves the caller's stream open when the archive is disposed,
			// which also completes the zip.
			using (_zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
			{
				// Parts ending in .rels, .xml and .png get default types; the loop below adds
				// overrides for each sheet and drawing.
				var types = new XElement(PkgTypes + "Types",
					new XElement(PkgTypes + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
					new XElement(PkgTypes + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
					new XElement(PkgTypes + "Default", new XAttribute("Extension", "png"), new XAttribute("ContentType", "image/png")),
					Override("/xl/workbook.xml", "spreadsheetml.sheet.main+xml"),
					Override("/xl/styles.xml", "spreadsheetml.styles+xml"),
					Override("/xl/sharedStrings.xml", "spreadsheetml.sharedStrings+xml"));
				var sheets = new XElement(Main + "sheets");
				var bookRels = new XElement(PkgRel + "Relationships");
				for (int i = 0; i < _book.Sheets.Count; i++)
				{
					var sheet = _book.Sheets[i];
					// The name relative to xl/ goes into the workbook's relationships, the full
					// name into the zip.
					string part = "worksheets/sheet" + (i + 1) + ".xml";
					// WriteSheet writes the drawing too when the sheet has pictures, so the
					// drawing override is added only then.
					if (WriteSheet(sheet, i, "xl/" + part))
						types.Add(Override("/xl/drawings/drawing" + (i + 1) + ".xml", "drawing+xml"));
					types.Add(Override("/xl/" + part, "spreadsheetml.worksheet+xml"));
					// Sheet i gets id i + 1 and relationship rId(i + 1); an unnamed sheet is
					// called "Sheet" plus that number.
					sheets.Add(new XElement(Main + "sheet", new XAttribute("name", sheet.Name ?? "Sheet" + (i + 1)),
						new XAttribute("sheetId", i + 1), new XAttribute(Rel + "id", "rId" + (i + 1))));
					bookRels.Add(Relationship("rId" + (i + 1), "worksheet", part));
				}
				int n = _book.Sheets.Count;
				// Styles and shared strings take the ids after the sheets', e.g. rId4 and rId5
				// with 3 sheets, so no id repeats.
				bookRels.Add(Relationship("rId" + (n + 1), "styles", "styles.xml"));
				bookRels.Add(Relationship("rId" + (n + 2), "sharedStrings", "sharedStrings.xml"));

				WritePart("xl/workbook.xml", new XElement(Main + "workbook", new XAttribute(XNamespace.Xmlns + "r", Rel),
					new XElement(Main + "bookViews", new XElement(Main + "workbookView")), sheets));
				WritePart("xl/_rels/workbook.xml.rels", bookRels);
				// Only now are the string and style tables complete, since every cell has been
				// written.
				WriteStrings();
				WriteStyles();
				WritePart("_rels/.rels", new XElement(PkgRel + "Relationships", Relationship("rId1", "officeDocument", "xl/workbook.xml")));
				WritePart("[Content_Types].xml", types);
			}
		}

		static XElement Override(string part, string type)
		{
			return new XElement(PkgTypes + "Override", new XAttribute("PartName", part), new XAttribute("ContentType", ContentTypes + type));
		}

		static XElement Relationship(string id, string type, string target)
		{
			return new XElement(PkgRel + "Relationship", new XAttribute("Id", id), new XAttribute("Type", RelTypes + type), new XAttribute("Target", target));
		}

		void WritePart(string name, XElement root)
		{
			// Each part is saved as UTF-8 with a standalone declaration and no indentation.
			using (var stream = _zip.CreateEntry(name).Open())
				new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root).Save(stream, SaveOptions.DisableFormatting);
		}

		// Column letters of a 0-based column index: 0 is A, 26 is AA.
		internal static string ColumnName(int col)
		{
			string name = string.Empty;
			// Bijective base 26: 27 becomes 28, 27 % 26 = 1 gives "B" and 27 / 26 = 1, then 0 % 26
			// = 0 gives "A", so "AB"; 25 gives "Z". The reader's ParseReference does the reverse.
			for (col++; col > 0; col = (col - 1) / 26)
				name = (char)('A' + (col - 1) % 26) + name;
			return name;
		}

		static string Num(double value)
		{
			// Round-trip format with a dot decimal, so reading the text back gives the same double
			// in any culture.
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		// Writes a sheet part; true if the sheet has pictures (then its drawing is written too).
		bool WriteSheet(XLSheet sheet, int index, string part)
		{
			// Pictures found in cells, each with its row and column, for the drawing written after
			// the sheet.
			var pictures = new List<KeyValuePair<int[], XLPictureShape>>();
			// UTF-8 without a byte order mark.
			var settings = new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false) };
			using (var stream = _zip.CreateEntry(part).Open())
			using (var w = XmlWriter.Create(stream, settings))
			{
				string ns = Main.NamespaceName;
				w.WriteStartDocument(true);
				w.WriteStartElement("worksheet", ns);
				// The r prefix is declared on the root for the drawing element's relationship id.
				w.WriteAttributeString("xmlns", "r", null, Rel.NamespaceName);
				int rows = sheet.Rows.Count, cols = sheet.Columns.Count;
				// 10 rows and 3 columns give "A1:C10"; an empty sheet gets no dimension.
				if (rows > 0 && cols > 0)
				{
					w.WriteStartElement("dimension", ns);
					w.WriteAttributeString("ref", "A1:" + ColumnName(cols - 1) + rows);
					w.WriteEndElement();
				}

				// frozen rows and columns
				w.WriteStartElement("sheetViews", ns);
				w.WriteStartElement("sheetView", ns);
				// The first sheet is the selected tab.
				if (index == 0)
					w.WriteAttributeString("tabSelected", "1");
				w.WriteAttributeString("workbookViewId", "0");
				int fr = sheet.Rows.Frozen, fc = sheet.Columns.Frozen;
				if (fr > 0 || fc > 0)
				{
					w.WriteStartElement("pane", ns);
					if (fc > 0)
						w.WriteAttributeString("xSplit", fc.ToString(CultureInfo.InvariantCulture));
					if (fr > 0)
						w.WriteAttributeString("ySplit", fr.ToString(CultureInfo.InvariantCulture));
					// The first scrolling cell: 2 frozen rows and 1 frozen column give "B3".
					w.WriteAttributeString("topLeftCell", ColumnName(Math.Max(0, fc)) + (Math.Max(0, fr) + 1));
					// With rows and columns frozen the bottom right pane is active, with rows only
					// the bottom left, with columns only the top right.
					w.WriteAttributeString("activePane", fr > 0 && fc > 0 ? "bottomRight" : fr > 0 ? "bottomLeft" : "topRight");
					w.WriteAttributeString("state", "frozen");
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();

				// Highest outline level over the rows that exist, written below as
				// outlineLevelRow.
				int outline = 0;
				for (int r = 0; r < rows; r++)
				{
					var row = sheet.Rows.Get(r);
					if (row != null)
						outline = Math.Max(outline, row.OutlineLevel);
				}
				w.WriteStartElement("sheetFormatPr", ns);
				// Twips go back to file units: 885 / 105 is about 8.43 column units, and 300 / 20
				// is 15 points.
				w.WriteAttributeString("defaultColWidth", Num(sheet.DefaultColumnWidth / TwipsPerWidth));
				w.WriteAttributeString("defaultRowHeight", Num(sheet.DefaultRowHeight / 20.0));
				w.WriteAttributeString("customHeight", "1");
				if (outline > 0)
					w.WriteAttributeString("outlineLevelRow", outline.ToString(CultureInfo.InvariantCulture));
				w.WriteEndElement();

				// column widths
				bool colsOpen = false;
				for (int c = 0; c < cols; c++)
				{
					var col = sheet.Columns.Get(c);
					// A negative width means no width of its own; each other column gets its own
					// col element with min equal to max.
					if (col == null || col.Width < 0)
						continue;
					if (!colsOpen)
						w.WriteStartElement("cols", ns);
					colsOpen = true;
					w.WriteStartElement("col", ns);
					w.WriteAttributeString("min", (c + 1).ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("max", (c + 1).ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("width", Num(col.Width / TwipsPerWidth));
					w.WriteAttributeString("customWidth", "1");
					w.WriteEndElement();
				}
				if (colsOpen)
					w.WriteEndElement();

				// rows and cells
				w.WriteStartElement("sheetData", ns);
				for (int r = 0; r < rows; r++)
				{
					var row = sheet.Rows.Get(r);
					if (row == null)
						continue;
					bool open = false;
					for (int c = 0; c < row._cells.Count; c++)
					{
						var cell = row._cells[c];
						// Cells are held by column index; null slots are unused columns.
						if (cell == null)
							continue;
						object value = cell.Value;
						var shape = value as XLPictureShape;
						// A picture goes to the drawing instead of the cell; the cell is still
						// written if it has a style or a formula.
						if (shape != null)
						{
							pictures.Add(new KeyValuePair<int[], XLPictureShape>(new[] { r, c }, shape));
							value = null;
						}
						// A DateTime needs a cell format even without a style, to get a date
						// number format; other unstyled values use format 0.
						int xf = cell.Style != null || value is DateTime ? StyleIndex(cell.Style, value) : 0;
						string formula = cell.Formula;
						// Cells with nothing to store are left out.
						if (value == null && xf == 0 && string.IsNullOrEmpty(formula))
							continue;
						// The row element opens at its first written cell, so a row without cells
						// produces nothing unless the check below keeps it.
						if (!open)
							WriteRowStart(w, row, r);
						open = true;
						WriteCell(w, ColumnName(c) + (r + 1), value, xf, formula);
					}
					// A row with a set height, or one that is hidden, outlined or collapsed, is
					// still written without cells so these settings survive.
					if (!open && (row.Height >= 0 || !row.Visible || row.OutlineLevel > 0 || row.Collapsed))
						WriteRowStart(w, row, r);
					else if (!open)
						continue;
					// Closes the row that WriteRowStart left open.
					w.WriteEndElement();
				}
				w.WriteEndElement();

				if (pictures.Count > 0)
				{
					w.WriteStartElement("drawing", ns);
					// The id matches the rId1 of the sheet relationships written after the part.
					w.WriteAttributeString("id", Rel.NamespaceName, "rId1");
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			// The drawing parts are created only after the sheet entry is closed, since a zip
			// archive in create mode writes one entry at a time.
			if (pictures.Count == 0)
				return false;
			WriteDrawing(index + 1, pictures);
			// The sheet's relationships point to its drawing relative to xl/worksheets.
			WritePart("xl/worksheets/_rels/sheet" + (index + 1) + ".xml.rels", new XElement(PkgRel + "Relationships",
				Relationship("rId1", "drawing", "../drawings/drawing" + (index + 1) + ".xml")));
			return true;
		}

		static void WriteRowStart(XmlWriter w, XLRow row, int r)
		{
			// Leaves the row element open for its cells; the caller closes it.
			w.WriteStartElement("row", Main.NamespaceName);
			w.WriteAttributeString("r", (r + 1).ToString(CultureInfo.InvariantCulture));
			if (row.Height >= 0)
			{
				// The height in twips goes out as points, e.g. 300 gives 15.
				w.WriteAttributeString("ht", Num(row.Height / 20.0));
				w.WriteAttributeString("customHeight", "1");
			}
			if (!row.Visible)
				w.WriteAttributeString("hidden", "1");
			if (row.OutlineLevel > 0)
				w.WriteAttributeString("outlineLevel", Math.Min(7, row.OutlineLevel).ToString(CultureInfo.InvariantCulture));
			if (row.Collapsed)
				w.WriteAttributeString("collapsed", "1");
		}

		// A cell: strings go to the shared string table, DateTime values as day numbers (with a
		// date format, see StyleIndex), numbers as they are, error values as error cells, other
		// objects as their text.
		void WriteCell(XmlWriter w, string reference, object value, int xf, string formula)
		{
			string ns = Main.NamespaceName;
			w.WriteStartElement("c", ns);
			w.WriteAttributeString("r", reference);
			// Format 0 is the default, so s is left out.
			if (xf != 0)
				w.WriteAttributeString("s", xf.ToString(CultureInfo.InvariantCulture));
			string text = null, type = null;
			if (value is bool)
			{
				type = "b";
				text = (bool)value ? "1" : "0";
			}
			else if (value is DateTime)
				text = Num(((DateTime)value).ToOADate());
			else if (value is TimeSpan)
				text = Num(((TimeSpan)value).TotalDays);
			else if (value is Exception && Array.IndexOf(ErrorTexts, ((Exception)value).Message) >= 0)
			{
				// Only exceptions whose message is one of ErrorTexts become error cells; other
				// exceptions fall through to the text branch.
				type = "e";
				text = ((Exception)value).Message;
			}
			else if (value != null && Type.GetTypeCode(value.GetType()) >= TypeCode.SByte && Type.GetTypeCode(value.GetType()) <= TypeCode.Decimal)
				text = Num(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			else if (value != null)
			{
				// Anything not written as a number above (type codes SByte to Decimal), including
				// char, is stored by its text.
				text = value.ToString();
				// Without a formula the text goes to the shared strings; with one it is the
				// formula's cached result, written inline as "str".
				if (string.IsNullOrEmpty(formula))
				{
					type = "s";
					text = StringIndex(text).ToString(CultureInfo.InvariantCulture);
				}
				else
					type = "str";
			}
			if (type != null)
				w.WriteAttributeString("t", type);
			if (!string.IsNullOrEmpty(formula))
				w.WriteElementString("f", ns, formula.StartsWith("=") ? formula.Substring(1) : formula);
			if (text != null)
				w.WriteElementString("v", ns, text);
			w.WriteEndElement();
		}

		int StringIndex(string text)
		{
			int id;
			// Duplicate texts share one index.
			if (!_stringIds.TryGetValue(text, out id))
			{
				_stringIds[text] = id = _strings.Count;
				_strings.Add(text);
			}
			return id;
		}

		void WriteStrings()
		{
			// count and uniqueCount are both the number of distinct strings.
			var sst = new XElement(Main + "sst", new XAttribute("count", _strings.Count), new XAttribute("uniqueCount", _strings.Count));
			foreach (var s in _strings)
			{
				var t = new XElement(Main + "t", s);
				// Leading or trailing white space needs xml:space="preserve", or readers may trim
				// it.
				if (s.Length > 0 && (char.IsWhiteSpace(s[0]) || char.IsWhiteSpace(s[s.Length - 1])))
					t.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));
				sst.Add(new XElement(Main + "si", t));
			}
			WritePart("xl/sharedStrings.xml", sst);
		}

		// Index of the cell format of a style in cellXfs; equal formats share one entry. A DateTime
		// value in a cell whose style has no number format gets the built-in date (or date and
		// time) format, so that it shows as a date.
		int StyleIndex(XLStyle style, object value)
		{
			// A DateTime whose style has no format gets built-in format 14 at midnight and 22
			// otherwise; this path skips _styleXfs, but the Table lookups in CellFormat still give
			// equal formats one index.
			if (value is DateTime && (style == null || style.Format.Length == 0))
				return CellFormat(style, XLFormatTable.BuiltIn(((DateTime)value).TimeOfDay == TimeSpan.Zero ? 14 : 22));
			int xf;
			// style is never null here: the caller passes a null style only with a DateTime, which
			// the branch above handles. The cache is keyed by object, so each style is turned into
			// XML once.
			if (!_styleXfs.TryGetValue(style, out xf))
				_styleXfs[style] = xf = CellFormat(style, null);
			return xf;
		}

		// Adds the cell format of a style (with another number format if given) and returns its index.
		int CellFormat(XLStyle style, string format)
		{
			var xf = new XElement(Main + "xf");
			string fmt = format ?? (style == null ? string.Empty : style.Format);
			// A negative id means the code is not built-in.
			int numFmt = XLFormatTable.BuiltInId(fmt);
			if (numFmt < 0 && !_numFmts.TryGetValue(fmt, out numFmt))
				_numFmts[fmt] = numFmt = 164 + _numFmts.Count;
			int font = 0, fill = 0, border = 0;
			XElement alignment = null;
			bool locked = true;
			if (style != null)
			{
				// Every style writes a font, its own or the book default; one equal to font 0 gets
				// id 0 and no applyFont.
				font = _fonts.Add(FontElement(style.Font ?? _book.DefaultFont));
				// Any pattern other than None is written as solid with BackColor as foreground; a
				// transparent BackColor leaves fill 0.
				if (style.BackPattern != XLPatternEnum.None && !XLStyle.IsTransparent(style.BackColor))
				{
					var pattern = new XElement(Main + "patternFill", new XAttribute("patternType", "solid"), ColorElement("fgColor", style.BackColor));
					// PatternColor goes in as background only when it is not transparent.
					if (!XLStyle.IsTransparent(style.PatternColor))
						pattern.Add(ColorElement("bgColor", style.PatternColor));
					fill = _fills.Add(new XElement(Main + "fill", pattern));
				}
				border = _borders.Add(BorderElement(style));
				alignment = new XElement(Main + "alignment");
				if (style.AlignHorz >= 0 && (int)style.AlignHorz < HorzAligns.Length)
					alignment.Add(new XAttribute("horizontal", HorzAligns[(int)style.AlignHorz]));
				if (style.AlignVert >= 0 && (int)style.AlignVert < VertAligns.Length)
					alignment.Add(new XAttribute("vertical", VertAligns[(int)style.AlignVert]));
				if (style.Rotation != 0)
					alignment.Add(new XAttribute("textRotation", style.Rotation));
				if (style.WordWrap)
					alignment.Add(new XAttribute("wrapText", 1));
				// An alignment with no attributes is dropped, so the default alignment writes
				// nothing.
				if (!alignment.HasAttributes)
					alignment = null;
				locked = style.Locked;
			}
			xf.Add(new XAttribute("numFmtId", numFmt), new XAttribute("fontId", font), new XAttribute("fillId", fill),
				new XAttribute("borderId", border), new XAttribute("xfId", 0));
			// Apply flags mark only the parts that differ from entry 0.
			if (numFmt != 0)
				xf.Add(new XAttribute("applyNumberFormat", 1));
			if (font != 0)
				xf.Add(new XAttribute("applyFont", 1));
			if (fill != 0)
				xf.Add(new XAttribute("applyFill", 1));
			if (border != 0)
				xf.Add(new XAttribute("applyBorder", 1));
			if (alignment != null)
				xf.Add(new XAttribute("applyAlignment", 1), alignment);
			// Locked is the default, so only an unlocked style writes protection.
			if (!locked)
				xf.Add(new XAttribute("applyProtection", 1), new XElement(Main + "protection", new XAttribute("locked", 0)));
			// Equal cell formats from different styles share one index.
			return _xfs.Add(xf);
		}

		// A font; a transparent color is the automatic color and is left out.
		static XElement FontElement(XLFont font)
		{
			// Children go in a fixed order, which also keeps the Table key equal for equal fonts.
			var e = new XElement(Main + "font");
			if (font.Bold)
				e.Add(new XElement(Main + "b"));
			if (font.Italic)
				e.Add(new XElement(Main + "i"));
			if (font.Underline)
				e.Add(new XElement(Main + "u"));
			e.Add(new XElement(Main + "sz", new XAttribute("val", Num(font.FontSize))));
			if (!XLStyle.IsTransparent(font.Color))
				e.Add(ColorElement("color", font.Color));
			e.Add(new XElement(Main + "name", new XAttribute("val", font.FontName)));
			return e;
		}

		static XElement ColorElement(string name, Color color)
		{
			// Alpha is written as the first byte, e.g. opaque red is "FFFF0000"; the reader
			// ignores that byte.
			return new XElement(Main + name, new XAttribute("rgb", string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B)));
		}

		// The borders of a style (none if style is null).
		static XElement BorderElement(XLStyle style)
		{
			var e = new XElement(Main + "border");
			// The up and down diagonals come from the Forward and Backward flags.
			if (style != null && (style.Diagonal & XLDiagonalFlags.Forward) != 0)
				e.Add(new XAttribute("diagonalUp", 1));
			if (style != null && (style.Diagonal & XLDiagonalFlags.Backward) != 0)
				e.Add(new XAttribute("diagonalDown", 1));
			e.Add(Line("left", style == null ? 0 : style.BorderLeft, style == null ? default(Color) : style.BorderColorLeft));
			e.Add(Line("right", style == null ? 0 : style.BorderRight, style == null ? default(Color) : style.BorderColorRight));
			e.Add(Line("top", style == null ? 0 : style.BorderTop, style == null ? default(Color) : style.BorderColorTop));
			e.Add(Line("bottom", style == null ? 0 : style.BorderBottom, style == null ? default(Color) : style.BorderColorBottom));
			// The diagonal line is written only when a direction is set; otherwise its element
			// stays empty.
			e.Add(Line("diagonal", style == null || style.Diagonal == XLDiagonalFlags.Empty ? 0 : style.DiagonalStyle,
				style == null ? default(Color) : style.DiagonalColor));
			return e;
		}

		static XElement Line(string name, XLLineStyleEnum line, Color color)
		{
			var e = new XElement(Main + name);
			// None and values past LineStyles give an empty side with no style or color.
			if (line > XLLineStyleEnum.None && (int)line < LineStyles.Length)
			{
				e.Add(new XAttribute("style", LineStyles[(int)line]));
				// a border with no color of its own is black
				e.Add(ColorElement("color", XLStyle.IsTransparent(color) ? Colors.Black : color));
			}
			return e;
		}

		void WriteStyles()
		{
			// Ids were given when the formats were added, so the order here does not matter.
			var numFmts = new XElement(Main + "numFmts", new XAttribute("count", _numFmts.Count));
			foreach (var fmt in _numFmts)
				numFmts.Add(new XElement(Main + "numFmt", new XAttribute("numFmtId", fmt.Value), new XAttribute("formatCode", fmt.Key)));
			var root = new XElement(Main + "styleSheet");
			// numFmts is left out when every format is built-in.
			if (_numFmts.Count > 0)
				root.Add(numFmts);
			// Counts come from the tables; the single cell style, Normal, is the xfId 0 that every
			// cell format points to.
			root.Add(new XElement(Main + "fonts", new XAttribute("count", _fonts.Items.Count), _fonts.Items),
				new XElement(Main + "fills", new XAttribute("count", _fills.Items.Count), _fills.Items),
				new XElement(Main + "borders", new XAttribute("count", _borders.Items.Count), _borders.Items),
				new XElement(Main + "cellStyleXfs", new XAttribute("count", 1), new XElement(Main + "xf", new XAttribute("numFmtId", 0),
					new XAttribute("fontId", 0), new XAttribute("fillId", 0), new XAttribute("borderId", 0))),
				new XElement(Main + "cellXfs", new XAttribute("count", _xfs.Items.Count), _xfs.Items),
				new XElement(Main + "cellStyles", new XAttribute("count", 1), new XElement(Main + "cellStyle",
					new XAttribute("name", "Normal"), new XAttribute("xfId", 0), new XAttribute("builtinId", 0))));
			WritePart("xl/styles.xml", root);
		}

		// The drawing of a sheet: each picture anchored at its cell, offset and sized by its
		// Rectangle (twips), with its image as a PNG part.
		void WriteDrawing(int sheet, List<KeyValuePair<int[], XLPictureShape>> pictures)
		{
			var drawing = new XElement(Xdr + "wsDr", new XAttribute(XNamespace.Xmlns + "xdr", Xdr), new XAttribute(XNamespace.Xmlns + "a", A),
				new XAttribute(XNamespace.Xmlns + "r", Rel));
			var rels = new XElement(PkgRel + "Relationships");
			// Relationship ids count within this drawing, from rId1.
			int id = 0;
			foreach (var picture in pictures)
			{
				// Image numbers continue across sheets through _images.
				var image = "image" + (++_images) + ".png";
				using (var stream = _zip.CreateEntry("xl/media/" + image).Open())
				{
					// Each picture is written as PNG, matching the png default content type.
					var png = picture.Value.GetPngBytes();
					stream.Write(png, 0, png.Length);
				}
				rels.Add(Relationship("rId" + (++id), "image", "../media/" + image));
				var rect = picture.Value.Rectangle;
				// Twips times 635 give EMUs, e.g. 100 twips is 63500; the cast truncates.
				long x = (long)(rect.X * EmuPerTwip), y = (long)(rect.Y * EmuPerTwip);
				long cx = (long)(rect.Width * EmuPerTwip), cy = (long)(rect.Height * EmuPerTwip);
				// A one-cell anchor at the picture's cell, with its offset from the cell's top
				// left and its size; the reader takes both back from here.
				drawing.Add(new XElement(Xdr + "oneCellAnchor",
					new XElement(Xdr + "from", new XElement(Xdr + "col", picture.Key[1]), new XElement(Xdr + "colOff", x),
						new XElement(Xdr + "row", picture.Key[0]), new XElement(Xdr + "rowOff", y)),
					new XElement(Xdr + "ext", new XAttribute("cx", cx), new XAttribute("cy", cy)),
					new XElement(Xdr + "pic",
						new XElement(Xdr + "nvPicPr",
							new XElement(Xdr + "cNvPr", new XAttribute("id", id + 1), new XAttribute("name", "Picture " + id)),
							new XElement(Xdr + "cNvPicPr")),
						new XElement(Xdr + "blipFill",
							new XElement(A + "blip", new XAttribute(Rel + "embed", "rId" + id)),
							new XElement(A + "stretch", new XElement(A + "fillRect"))),
						new XElement(Xdr + "spPr",
							new XElement(A + "xfrm", new XElement(A + "off", new XAttribute("x", 0), new XAttribute("y", 0)),
								new XElement(A + "ext", new XAttribute("cx", cx), new XAttribute("cy", cy))),
							new XElement(A + "prstGeom", new XAttribute("prst", "rect"), new XElement(A + "avLst")))),
					new XElement(Xdr + "clientData")));
			}
			// Named by the sheet's 1-based number, matching the sheet relationships and the
			// content type override added in Write.
			WritePart("xl/drawings/drawing" + sheet + ".xml", drawing);
			WritePart("xl/drawings/_rels/drawing" + sheet + ".xml.rels", rels);
		}
	}
}
