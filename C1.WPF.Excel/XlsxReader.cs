/*
 * Opens the package and reads the theme, shared strings and styles that the workbook's
 * relationships point to, and only then the sheets, because cells look up strings, number formats
 * and style tables by index in what was read before. Style tables stay raw XML until a cell asks
 * for a format index, which then becomes one cached XLStyle. Relationship files become
 * id-to-(type, part) maps, so each lookup goes from an element's r:id to a resolved part name in
 * the zip. The zip is open only during Read, so every helper that loads a part must run inside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace C1.WPF.Excel
{
	// Reads a book from an Office Open XML spreadsheet (.xlsx): follows the package relationships
	// from the workbook to its sheets, shared strings, styles, theme and drawings. Elements are
	// matched by local name, so both the transitional and the strict namespaces are read.
	internal class XlsxReader
	{
		C1XLBook _book;
		/// <summary>
		/// Set by Read for the length of its using block; Load, Relationships and ReadDrawing read
		/// parts through it.
		/// </summary>
		ZipArchive _zip;
		/// <summary>
		/// Shared strings in file order; a cell of type "s" holds an index into this list.
		/// </summary>
		List<string> _strings = new List<string>();
		/// <summary>
		/// Custom number formats by numFmtId; an id not found here falls back to the built-in
		/// table.
		/// </summary>
		Dictionary<int, string> _numFmts = new Dictionary<int, string>();
		/// <summary>
		/// Style table entries in file order, so the fontId, fillId, borderId and xf index of a
		/// cell format are positions in these lists.
		/// </summary>
		List<XElement> _fonts = new List<XElement>(), _fills = new List<XElement>(), _borders = new List<XElement>(), _xfs = new List<XElement>();
		// styles made so far, by cell format index (one style object is shared by its cells)
		Dictionary<int, XLStyle> _styles = new Dictionary<int, XLStyle>();
		/// <summary>
		/// Theme colors after ReadTheme's reordering; a color's theme attribute indexes this list.
		/// </summary>
		List<Color> _theme = new List<Color>();

		internal XlsxReader(C1XLBook book)
		{
			_book = book;
		}

		internal void Read(Stream stream)
		{
			// The third argument leaves the caller's stream open when the archive is disposed.
			using (_zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
			{
				// The empty part name maps to the package's own "_rels/.rels".
				var root = Relationships(string.Empty);
				string bookPart = root.Where(r => r.Value.Key.EndsWith("/officeDocument")).Select(r => r.Value.Value).FirstOrDefault() ?? "xl/workbook.xml";
				var bookRels = Relationships(bookPart);
				// FirstOrDefault on the pairs yields a default pair with a null Value when no
				// relationship has this type, which the null check catches.
				var part = bookRels.Values.FirstOrDefault(r => r.Key.EndsWith("/theme")).Value;
				if (part != null)
					ReadTheme(Load(part));
				part = bookRels.Values.FirstOrDefault(r => r.Key.EndsWith("/sharedStrings")).Value;
				if (part != null)
					foreach (var si in Children(Load(part), "si"))
						_strings.Add(Text(si));
				part = bookRels.Values.FirstOrDefault(r => r.Key.EndsWith("/styles")).Value;
				if (part != null)
					ReadStyles(Load(part));
				// Sheets are added in workbook order; a sheet whose r:id has no relationship is
				// skipped and never added to the book.
				foreach (var s in Children(Child(Load(bookPart), "sheets"), "sheet"))
				{
					KeyValuePair<string, string> target;
					if (bookRels.TryGetValue(RelId(s), out target))
						ReadSheet(_book.AddSheet((string)s.Attribute("name")), target.Value);
				}
			}
		}

		/// <summary>
		/// A part name missing from the zip throws InvalidDataException rather than returning null.
		/// </summary>
		XElement Load(string part)
		{
			var entry = _zip.GetEntry(part);
			if (entry == null)
				throw new InvalidDataException(C1XLBook.GetString("The package has no part " + part + "."));
			using (var stream = entry.Open())
				return XDocument.Load(stream).Root;
		}

		// Relationships of a part: id -> (type, target part name).
		Dictionary<string, KeyValuePair<string, string>> Relationships(string part)
		{
			var rels = new Dictionary<string, KeyValuePair<string, string>>();
			// The folder of the part with its trailing slash, e.g. "xl/" for "xl/workbook.xml",
			// since relative targets resolve against it.
			string dir = part.Contains("/") ? part.Substring(0, part.LastIndexOf('/') + 1) : string.Empty;
			// For "xl/workbook.xml" this gives "xl/_rels/workbook.xml.rels"; a part without such
			// an entry has no relationships.
			string name = dir + "_rels/" + part.Substring(dir.Length) + ".rels";
			if (_zip.GetEntry(name) == null)
				return rels;
			foreach (var r in Children(Load(name), "Relationship"))
			{
				// External targets are not parts of the package, so they get no entry.
				if ((string)r.Attribute("TargetMode") == "External")
					continue;
				string target = ((string)r.Attribute("Target")).Replace('\\', '/');
				// A leading slash makes the target relative to the package root; otherwise it is
				// joined to the part's folder.
				target = target.StartsWith("/") ? target.Substring(1) : dir + target;
				// resolve "../"
				var names = new List<string>();
				// Each ".." drops the previous segment and "." is dropped, so "xl/worksheets/"
				// plus "../drawings/drawing1.xml" becomes "xl/drawings/drawing1.xml"; a ".." with
				// nothing left to drop is ignored.
				foreach (var n in target.Split('/'))
				{
					if (n == "..")
					{
						if (names.Count > 0)
							names.RemoveAt(names.Count - 1);
					}
					else if (n != ".")
						names.Add(n);
				}
				// A repeated Id keeps the last relationship.
				rels[(string)r.Attribute("Id")] = new KeyValuePair<string, string>((string)r.Attribute("Type"), string.Join("/", names));
			}
			return rels;
		}

		static IEnumerable<XElement> Children(XElement e, string name)
		{
			// A null parent gives no children, so calls can be chained through missing elements
			// without null checks; names are compared without their namespace.
			return e == null ? Enumerable.Empty<XElement>() : e.Elements().Where(c => c.Name.LocalName == name);
		}

		static XElement Child(XElement e, string name)
		{
			return Children(e, name).FirstOrDefault();
		}

		// The r:id attribute (a relationship id) of an element.
		static string RelId(XElement e)
		{
			// Any namespaced attribute named id counts, whatever its prefix; with none the empty
			// string is returned.
			return e.Attributes().Where(a => a.Name.LocalName == "id" && a.Name.Namespace != XNamespace.None).Select(a => a.Value).FirstOrDefault() ?? string.Empty;
		}

		// The text of a shared or inline string: its t, or the t of its runs (phonetic runs left out).
		static string Text(XElement si)
		{
			var t = Child(si, "t");
			// With no si (an inline cell lacking its is element) both lookups find nothing and the
			// result is the empty string; runs without a t add nothing.
			return t != null ? t.Value : string.Concat(Children(si, "r").Select(r => (string)Child(r, "t")));
		}

		static double Number(XElement e, string attribute, double none)
		{
			double value;
			var a = e == null ? null : e.Attribute(attribute);
			// A missing element or attribute, or text that is not an invariant-culture number,
			// gives the none value.
			return a != null && double.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : none;
		}

		static bool Flag(XElement e, string attribute)
		{
			var a = e == null ? null : e.Attribute(attribute);
			// Only "1" and "true" count; the comparison is case-sensitive, so "True" is false, as
			// is a missing attribute.
			return a != null && (a.Value == "1" || a.Value == "true");
		}

		// The theme's colors in the order styles number them: light 1, dark 1, light 2, dark 2,
		// accents 1 to 6, hyperlink, followed hyperlink.
		void ReadTheme(XElement theme)
		{
			var scheme = theme.Descendants().FirstOrDefault(e => e.Name.LocalName == "clrScheme");
			if (scheme == null)
				return;
			foreach (var slot in scheme.Elements())
			{
				// A slot holds one color element: sysClr keeps its current value in lastClr,
				// srgbClr in val.
				var c = slot.Elements().FirstOrDefault();
				// The conditional binds looser than ??, so a present element yields lastClr if
				// set, else val.
				string rgb = c == null ? null : (string)c.Attribute("lastClr") ?? (string)c.Attribute("val");
				// A slot without a six-digit value still adds black, so later slots keep their
				// index.
				_theme.Add(rgb != null && rgb.Length == 6 ? Rgb("FF" + rgb) : Colors.Black);
			}
			// The scheme lists dark 1, light 1, dark 2, light 2, so pairs 0/1 and 2/3 are swapped
			// into style order; with fewer than two colors nothing moves.
			for (int i = 0; i + 1 < 4 && i + 1 < _theme.Count; i += 2)
			{
				var dark = _theme[i];
				_theme[i] = _theme[i + 1];
				_theme[i + 1] = dark;
			}
		}

		// An rgb value is opaque: Excel ignores its first byte, which many writers leave 00.
		static Color Rgb(string argb)
		{
			// Text that is not hex makes uint.Parse throw. "FFC00000" gives red 0xC0, green 0 and
			// blue 0, always with alpha 255.
			uint v = uint.Parse(argb, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return Color.FromArgb(255, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
		}

		// A color element: rgb, indexed (palette), or theme with an optional tint; transparent
		// for the automatic color (also indexed 64, the system foreground) or none.
		Color ReadColor(XElement e)
		{
			// Transparent black is returned for the automatic color, a missing element and, below,
			// a theme index past the theme.
			if (e == null || Flag(e, "auto") || (string)e.Attribute("indexed") == "64")
				return Color.FromArgb(0, 0, 0, 0);
			Color color;
			// When an element has several, rgb wins over indexed, which wins over theme.
			if (e.Attribute("rgb") != null)
				color = Rgb((string)e.Attribute("rgb"));
			else if (e.Attribute("indexed") != null)
				color = XLStyle.ColorFromIndex((int)Number(e, "indexed", 64));
			else if (e.Attribute("theme") != null && (int)Number(e, "theme", 0) < _theme.Count)
				color = _theme[(int)Number(e, "theme", 0)];
			else
				return Color.FromArgb(0, 0, 0, 0);
			// tint lightens toward white (> 0) or darkens toward black (< 0)
			double tint = Number(e, "tint", 0);
			// Each channel moves by the tint's share of the distance: tint -0.25 turns 200 into
			// 150, tint 0.4 turns 100 into 100 + 155 * 0.4 = 162; alpha is kept.
			Func<byte, byte> apply = v => (byte)Math.Round(tint < 0 ? v * (1 + tint) : v + (255 - v) * tint);
			return tint == 0 ? color : Color.FromArgb(color.A, apply(color.R), apply(color.G), apply(color.B));
		}

		void ReadStyles(XElement styles)
		{
			foreach (var f in Children(Child(styles, "numFmts"), "numFmt"))
				_numFmts[(int)Number(f, "numFmtId", 0)] = (string)f.Attribute("formatCode") ?? string.Empty;
			// File order is kept, because cell formats refer to entries by position.
			_fonts.AddRange(Children(Child(styles, "fonts"), "font"));
			_fills.AddRange(Children(Child(styles, "fills"), "fill"));
			_borders.AddRange(Children(Child(styles, "borders"), "border"));
			_xfs.AddRange(Children(Child(styles, "cellXfs"), "xf"));
			// Font 0 is the workbook's normal font, so it becomes the book default and GetStyle
			// does not copy it onto styles.
			if (_fonts.Count > 0)
				_book.DefaultFont = ReadFont(_fonts[0]);
		}

		XLFont ReadFont(XElement f)
		{
			var u = Child(f, "u");
			// The name is null without a name element and the size defaults to 10. b and i count
			// when present without val or with a true val, so <b val="0"/> is not bold; any u
			// other than val "none" counts as underlined.
			return new XLFont((string)Child(f, "name")?.Attribute("val"), (float)Number(Child(f, "sz"), "val", 10),
				Child(f, "b") != null && (Child(f, "b").Attribute("val") == null || Flag(Child(f, "b"), "val")),
				Child(f, "i") != null && (Child(f, "i").Attribute("val") == null || Flag(Child(f, "i"), "val")),
				u != null && (string)u.Attribute("val") != "none", ReadColor(Child(f, "color")));
		}

		// The style of a cell format index: null for the default format 0, else one style per index.
		XLStyle GetStyle(int index)
		{
			// Index 0 and out-of-range indexes give null, the book's default style.
			if (index <= 0 || index >= _xfs.Count)
				return null;
			XLStyle style;
			// Cached, so all cells with the same s share one XLStyle object and a change to it
			// shows in each of them.
			if (_styles.TryGetValue(index, out style))
				return style;
			var xf = _xfs[index];
			_styles[index] = style = new XLStyle(_book);
			int numFmt = (int)Number(xf, "numFmtId", 0);
			string fmt;
			// A custom format with the id wins over the built-in one; an id known to neither gives
			// the empty format.
			style.Format = _numFmts.TryGetValue(numFmt, out fmt) ? fmt : XLFormatTable.BuiltIn(numFmt) ?? string.Empty;
			int font = (int)Number(xf, "fontId", 0);
			if (font > 0 && font < _fonts.Count)
				style.Font = ReadFont(_fonts[font]);
			int fill = (int)Number(xf, "fillId", 0);
			// A fillId past the table gives no pattern; none and gray125 patterns leave BackColor
			// unset.
			var pattern = fill < _fills.Count ? Child(_fills[fill], "patternFill") : null;
			string type = pattern == null ? null : (string)pattern.Attribute("patternType");
			if (pattern != null && type != "none" && type != "gray125")
			{
				// a solid fill's color is its foreground color
				var color = ReadColor(Child(pattern, "fgColor"));
				// An automatic or missing foreground color leaves BackColor unset.
				if (!XLStyle.IsTransparent(color))
					style.BackColor = color;
			}
			int border = (int)Number(xf, "borderId", 0);
			// Border 0 is taken as no borders; each side below is set only when Line reports a
			// known style other than none.
			if (border > 0 && border < _borders.Count)
			{
				var b = _borders[border];
				XLLineStyleEnum line;
				if (Line(Child(b, "left"), out line))
				{
					style.BorderLeft = line;
					style.BorderColorLeft = ReadColor(Child(Child(b, "left"), "color"));
				}
				if (Line(Child(b, "right"), out line))
				{
					style.BorderRight = line;
					style.BorderColorRight = ReadColor(Child(Child(b, "right"), "color"));
				}
				if (Line(Child(b, "top"), out line))
				{
					style.BorderTop = line;
					style.BorderColorTop = ReadColor(Child(Child(b, "top"), "color"));
				}
				if (Line(Child(b, "bottom"), out line))
				{
					style.BorderBottom = line;
					style.BorderColorBottom = ReadColor(Child(Child(b, "bottom"), "color"));
				}
				if (Line(Child(b, "diagonal"), out line))
				{
					// diagonalUp maps to Forward and diagonalDown to Backward; both give both
					// flags.
					style.Diagonal = (Flag(b, "diagonalUp") ? XLDiagonalFlags.Forward : 0) | (Flag(b, "diagonalDown") ? XLDiagonalFlags.Backward : 0);
					style.DiagonalStyle = line;
					style.DiagonalColor = ReadColor(Child(Child(b, "diagonal"), "color"));
				}
			}
			var align = Child(xf, "alignment");
			if (align != null)
			{
				// The writer's name arrays are ordered by enum value, so a name's position is the
				// value, e.g. "center" gives 2; a missing or unknown name gives -1 and leaves the
				// style as is.
				int i = Array.IndexOf(XlsxWriter.HorzAligns, (string)align.Attribute("horizontal"));
				if (i >= 0)
					style.AlignHorz = (XLAlignHorzEnum)i;
				i = Array.IndexOf(XlsxWriter.VertAligns, (string)align.Attribute("vertical"));
				if (i >= 0)
					style.AlignVert = (XLAlignVertEnum)i;
				// Only sets true; an unwrapped format keeps the style's default.
				if (Flag(align, "wrapText"))
					style.WordWrap = true;
				if (align.Attribute("textRotation") != null)
					style.Rotation = (int)Number(align, "textRotation", 0);
			}
			var protection = Child(xf, "protection");
			// Without a locked attribute the style's default is kept.
			if (protection != null && protection.Attribute("locked") != null)
				style.Locked = Flag(protection, "locked");
			return style;
		}

		static bool Line(XElement e, out XLLineStyleEnum line)
		{
			// The position of the style name in LineStyles is its XLLineStyleEnum value; a missing
			// element or unknown name gives -1.
			int i = e == null ? -1 : Array.IndexOf(XlsxWriter.LineStyles, (string)e.Attribute("style"));
			line = (XLLineStyleEnum)Math.Max(0, i);
			// None (0) and unknown names give false, with line set to None.
			return i > 0;
		}

		// Parses a cell reference such as "AB12" into a 0-based row and column.
		internal static bool ParseReference(string reference, out int row, out int col)
		{
			row = col = 0;
			int i = 0;
			for (; i < reference.Length && char.IsLetter(reference[i]); i++)
				col = col * 26 + char.ToUpperInvariant(reference[i]) - 'A' + 1;
			// False when there are no letters or the rest is not a positive decimal integer, so
			// "$A$1" and "A0" fail.
			bool ok = i > 0 && int.TryParse(reference.Substring(i), NumberStyles.None, CultureInfo.InvariantCulture, out row) && row > 0;
			row--;
			col--;
			return ok;
		}

		void ReadSheet(XLSheet sheet, string part)
		{
			var ws = Load(part);
			var format = Child(ws, "sheetFormatPr");
			if (format != null)
			{
				// defaultRowHeight is in points and stored as twips (15 pt gives 300); the
				// fallback converts the current value back, so a missing attribute keeps it.
				sheet.DefaultRowHeight = (int)Math.Round(Number(format, "defaultRowHeight", sheet.DefaultRowHeight / 20.0) * 20);
				// Widths are in character units of 105 twips, e.g. 8.43 gives 885.15, rounded to
				// 885.
				sheet.DefaultColumnWidth = (int)Math.Round(Number(format, "defaultColWidth", sheet.DefaultColumnWidth / XlsxWriter.TwipsPerWidth) * XlsxWriter.TwipsPerWidth);
			}
			var pane = Child(Child(Child(ws, "sheetViews"), "sheetView"), "pane");
			// Both frozen and frozenSplit states count; a plain split is not read as frozen.
			if (pane != null && ((string)pane.Attribute("state") ?? string.Empty).StartsWith("frozen"))
			{
				sheet.Rows.Frozen = (int)Number(pane, "ySplit", 0);
				sheet.Columns.Frozen = (int)Number(pane, "xSplit", 0);
			}

			int r = -1;
			foreach (var rowElement in Children(Child(ws, "sheetData"), "row"))
			{
				// r is 1-based; a row without it follows the previous row, since the fallback r +
				// 2 is the next row's 1-based number, e.g. 1 for the first.
				r = (int)Number(rowElement, "r", r + 2) - 1;
				var row = sheet.Rows[r];
				if (rowElement.Attribute("ht") != null)
					row.Height = (int)Math.Round(Number(rowElement, "ht", 0) * 20);
				row.Visible = !Flag(rowElement, "hidden");
				row.OutlineLevel = (int)Number(rowElement, "outlineLevel", 0);
				row.Collapsed = Flag(rowElement, "collapsed");
				int c = -1;
				foreach (var ce in Children(rowElement, "c"))
				{
					int cr;
					// Only the column of the reference is used; the row always comes from the row
					// element.
					if (!ParseReference((string)ce.Attribute("r") ?? string.Empty, out cr, out c))
						c++;
					ReadCell(sheet[r, c], ce);
				}
			}

			// column widths (a hidden column has width 0); a range reaching past the used columns
			// is applied up to them only
			int used = sheet.Columns.Count;
			foreach (var col in Children(Child(ws, "cols"), "col"))
			{
				// used is the column count after the cells are read. With 5 used columns, min 1
				// and max 16384 apply to columns 1 to 5; a min of 7 past them sets column 7 alone.
				int min = (int)Number(col, "min", 1), max = Math.Min((int)Number(col, "max", min), Math.Max(used, min));
				// A hidden range gets width 0 whatever its width attribute; a range with neither
				// is left alone.
				for (int i = min - 1; i < max; i++)
					if (Flag(col, "hidden"))
						sheet.Columns[i].Width = 0;
					else if (col.Attribute("width") != null)
						sheet.Columns[i].Width = (int)Math.Round(Number(col, "width", 0) * XlsxWriter.TwipsPerWidth);
			}

			var drawing = Child(ws, "drawing");
			KeyValuePair<string, string> target;
			// The drawing's r:id is looked up in the sheet part's own relationships, not the
			// workbook's.
			if (drawing != null && Relationships(part).TryGetValue(RelId(drawing), out target))
				ReadDrawing(sheet, target.Value);
		}

		void ReadCell(XLCell cell, XElement ce)
		{
			// A cell without s gets format 0, which GetStyle returns as null.
			cell.Style = GetStyle((int)Number(ce, "s", 0));
			var f = Child(ce, "f");
			// An empty f element sets no formula.
			if (f != null && f.Value.Length > 0)
				cell.Formula = f.Value;
			string v = (string)Child(ce, "v");
			switch ((string)ce.Attribute("t"))
			{
				case "s":
					int index;
					// An index that does not parse or lies outside the shared strings leaves the
					// value unset.
					if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0 && index < _strings.Count)
						cell.Value = _strings[index];
					break;
				case "inlineStr":
					cell.Value = Text(Child(ce, "is"));
					break;
				case "b":
					cell.Value = v == "1" || v == "true";
					break;
				// The cached text result of a formula, stored as is.
				case "str":
					cell.Value = v;
					break;
				case "e":
					// an error value: an exception whose message is the error text
					cell.Value = v == null ? null : new Exception(v);
					break;
				case "d":
					DateTime date;
					// Text that does not parse as a date leaves the value unset.
					if (DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
						cell.Value = date;
					break;
				default:
					// a number; in a cell with a date format, a day number
					double number;
					// Cells typed "n" or untyped end here. The bounds are the open range
					// DateTime.FromOADate accepts, so a day number outside it stays a number
					// instead of throwing.
					if (v != null && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
						cell.Value = cell.Style != null && cell.Style._isDateFormat && number > -657435 && number < 2958466
							? (object)DateTime.FromOADate(number) : number;
					break;
			}
		}

		// Pictures of a drawing: each goes into the cell of its anchor's top left corner, at its
		// offset in that cell and with its size (twips).
		void ReadDrawing(XLSheet sheet, string part)
		{
			// The drawing's own relationships resolve the image ids of its pictures.
			var rels = Relationships(part);
			foreach (var anchor in Load(part).Elements())
			{
				var from = Child(anchor, "from");
				var pic = Child(anchor, "pic");
				var blip = pic == null ? null : pic.Descendants().FirstOrDefault(e => e.Name.LocalName == "blip");
				KeyValuePair<string, string> target;
				string embed = blip == null ? null : blip.Attributes().Where(x => x.Name.LocalName == "embed").Select(x => x.Value).FirstOrDefault();
				// Anchors without a from, shapes that are not pictures and images whose part
				// cannot be found are skipped.
				if (from == null || embed == null || !rels.TryGetValue(embed, out target) || _zip.GetEntry(target.Value) == null)
					continue;
				// The size is the picture's xfrm extent, else the anchor's own ext; with neither,
				// Number gives 0 width and height.
				var ext = pic.Descendants().FirstOrDefault(e => e.Name.LocalName == "ext" && e.Parent.Name.LocalName == "xfrm") ?? Child(anchor, "ext");
				byte[] data;
				using (var stream = _zip.GetEntry(target.Value).Open())
				using (var ms = new MemoryStream())
				{
					stream.CopyTo(ms);
					data = ms.ToArray();
				}
				// EMUs divided by 635 give twips, e.g. colOff 63500 is 100 twips.
				var rect = new Rect(Value(from, "colOff") / XlsxWriter.EmuPerTwip, Value(from, "rowOff") / XlsxWriter.EmuPerTwip,
					Number(ext, "cx", 0) / XlsxWriter.EmuPerTwip, Number(ext, "cy", 0) / XlsxWriter.EmuPerTwip);
				// The picture replaces its cell's value; a later picture anchored in the same cell
				// replaces an earlier one.
				sheet[(int)Value(from, "row"), (int)Value(from, "col")].Value = new XLPictureShape(XLPictureShape.DecodeImage(data), rect);
			}
		}

		// The number held by a child element.
		static double Value(XElement e, string child)
		{
			double value;
			var c = Child(e, child);
			// A missing child or unparsable text gives 0.
			return c != null && double.TryParse(c.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}
	}
}
