using System;
using System.Collections.Generic;
using System.IO;
using C1.WPF.Excel.Tokens;
using OpenMcdf;

namespace C1.WPF.Excel
{
	// Writes a book as an .xls file: a BIFF8 "Workbook" stream (workbook globals, then one
	// substream per sheet) inside an OLE2 compound file.
	internal class XlsWriter
	{
		// first cell XF of the book's styles: 15 style XFs, the default cell XF and two date XFs come first
		const int FirstStyleXF = 18;
		// a column width unit is a maximum digit width, 105 twips; COLINFO counts 1/256 units
		const double TwipsPerWidth = 105;

		C1XLBook _book;
		List<string> _strings = new List<string>();
		Dictionary<string, int> _stringIds = new Dictionary<string, int>();
		int _stringCount;
		// XF index of each style object seen (the exporter makes one per cell), and the distinct styles
		Dictionary<XLStyle, int> _xfs = new Dictionary<XLStyle, int>(ReferenceEqualityComparer.Instance);
		Dictionary<XLStyle, int> _distinct = new Dictionary<XLStyle, int>();
		List<XLStyle> _styles = new List<XLStyle>();
		Dictionary<XLCell, BiffFormula> _formulas = new Dictionary<XLCell, BiffFormula>();

		internal XlsWriter(C1XLBook book)
		{
			_book = book;
		}

		internal void Write(Stream stream)
		{
			// font 4 does not exist in BIFF: the list keeps a copy of the default font there, so
			// that a list position is a font index
			_book._fonts.Clear();
			for (int i = 0; i < 5; i++)
				_book._fonts.Add(_book.DefaultFont);
			_book._extNames.Clear();
			_book._xti.Clear();
			foreach (var sheet in Sheets())
				ForEachCell(sheet, (r, c, cell) => Prepare(sheet, cell));

			var ms = new MemoryStream();
			var bw = new BiffWriter(ms);
			var sheetPositions = WriteGlobals(bw, ms);
			var bytes = new BinaryWriter(ms);
			int index = 0;
			foreach (var sheet in Sheets())
			{
				long start = ms.Position;
				WriteSheet(bw, sheet);
				long end = ms.Position;
				ms.Position = sheetPositions[index++];
				bytes.Write((int)start);
				bytes.Flush();
				ms.Position = end;
			}
			// streams under 4096 bytes would go to the mini stream, which Excel does not expect
			if (ms.Length < 4096)
				ms.SetLength(4096);

			using (var root = RootStorage.Create(stream, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
			using (var workbook = root.CreateStream("Workbook"))
			{
				ms.Position = 0;
				ms.CopyTo(workbook);
			}
		}

		IEnumerable<XLSheet> Sheets()
		{
			for (int i = 0; i < _book.Sheets.Count; i++)
				yield return _book.Sheets[i];
		}

		static void ForEachCell(XLSheet sheet, Action<int, int, XLCell> action)
		{
			for (int r = 0; r < sheet.Rows.Count && r < 65536; r++)
			{
				var row = sheet.Rows.Get(r);
				if (row != null)
					for (int c = 0; c < row._cells.Count && c < 256; c++)
						if (row._cells[c] != null)
							action(r, c, row._cells[c]);
			}
		}

		// Collects a cell's string, style and formula before the globals are written (formulas
		// may add defined and external names).
		void Prepare(XLSheet sheet, XLCell cell)
		{
			if (!string.IsNullOrEmpty(cell.Formula))
			{
				var formula = new BiffFormula(sheet);
				formula.Text = cell.Formula;
				_formulas[cell] = formula;
			}
			else if (cell.Value is string || IsOther(cell.Value))
			{
				string text = cell.Value.ToString();
				_stringCount++;
				if (!_stringIds.ContainsKey(text))
				{
					_stringIds[text] = _strings.Count;
					_strings.Add(text);
				}
			}
			int xf;
			if (cell.Style != null && !_xfs.ContainsKey(cell.Style))
			{
				// UpdateBiff may change the style (border colors): an unchanged copy is the key
				if (!_distinct.TryGetValue(cell.Style, out xf))
				{
					_distinct[cell.Style.Clone()] = xf = FirstStyleXF + _styles.Count;
					cell.Style.UpdateBiff(_book);
					_styles.Add(cell.Style);
				}
				_xfs[cell.Style] = xf;
			}
		}

		// Values written as their text: anything but numbers, strings, booleans, dates, errors and pictures.
		static bool IsOther(object value)
		{
			return value != null && !(value is string) && !(value is bool) && !(value is DateTime)
				&& !(value is Exception) && !(value is XLPictureShape) && !IsNumber(value);
		}

		static bool IsNumber(object value)
		{
			return value is double || value is float || value is decimal || value is int || value is long
				|| value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;
		}

		// XF of a cell: its style's, or for a date without a number format the date XF (16) or
		// date and time XF (17), else the default cell XF (15).
		int XF(XLCell cell)
		{
			if (cell.Value is DateTime && (cell.Style == null || string.IsNullOrEmpty(cell.Style.Format)))
				return ((DateTime)cell.Value).TimeOfDay == TimeSpan.Zero ? 16 : 17;
			return cell.Style != null ? _xfs[cell.Style] : 15;
		}

		// Writes the workbook globals; returns the stream positions of the BOUNDSHEET sheet offsets.
		List<long> WriteGlobals(BiffWriter bw, MemoryStream ms)
		{
			WriteBOF(bw, 0x0005);
			bw.Open(BiffCode.CODEPAGE);
			bw.Write((short)1200);
			bw.Close();
			bw.Open(BiffCode.WINDOW1);
			foreach (short value in new short[] { 0, 0, 0x3000, 0x2000, 0x38, 0, 0, 1, 0x258 })
				bw.Write(value);
			bw.Close();
			bw.Open(BiffCode.DATEMODE);
			bw.Write((short)0);
			bw.Close();

			for (int i = 0; i < _book._fonts.Count; i++)
				if (i != 4)
					WriteFont(bw, _book._fonts[i]);
			foreach (var format in _book._formats)
			{
				if (XLFormatTable.BuiltIn(format.Key) != null || format.Value == null)
					continue;
				bw.Open(BiffCode.FORMAT);
				bw.Write(format.Key);
				bw.WriteString(format.Value, false);
				bw.Close();
			}
			// style XFs (0 the normal style), the default cell XF, the date and date-time cell XFs
			for (int i = 0; i < 15; i++)
				WriteXF(bw, 0, unchecked((short)0xfff5), i == 0 ? 0 : 0xf4);
			WriteXF(bw, 0, 0x0001, 0);
			WriteXF(bw, 14, 0x0001, 0x04);
			WriteXF(bw, 22, 0x0001, 0x04);
			foreach (var style in _styles)
				style.Save(bw);
			bw.Open(BiffCode.STYLE);
			bw.Write(unchecked((short)0x8000));
			bw.Write((byte)0);
			bw.Write((byte)0xff);
			bw.Close();

			var positions = new List<long>();
			foreach (var sheet in Sheets())
			{
				positions.Add(ms.Position + 4);
				bw.Open(BiffCode.BOUNDSHEET);
				bw.Write(0);
				bw.Write((short)0);
				bw.WriteString(sheet.Name, true);
				bw.Close();
			}

			// this book's sheets, then the add-in functions; one EXTERNSHEET entry per sheet and
			// one for the add-ins
			int sheets = _book.Sheets.Count;
			bw.Open(BiffCode.SUPBOOK);
			bw.Write((short)sheets);
			bw.Write((short)0x0401);
			bw.Close();
			if (_book._extNames.Count > 0)
			{
				bw.Open(BiffCode.SUPBOOK);
				bw.Write((short)1);
				bw.Write((short)0x3a01);
				bw.Close();
				foreach (var name in _book._extNames)
				{
					bw.Open(BiffCode.EXTERNNAME);
					bw.Write((short)0);
					bw.Write(0);
					bw.WriteString(name.Name, true);
					bw.Write(Formula(name.Formula));
					bw.Close();
				}
			}
			bw.Open(BiffCode.EXTERNSHEET);
			bw.Write((short)(sheets + (_book._extNames.Count > 0 ? 1 : 0)));
			for (int i = 0; i < sheets; i++)
			{
				bw.Write((short)0);
				bw.Write((short)i);
				bw.Write((short)i);
			}
			if (_book._extNames.Count > 0)
			{
				bw.Write((short)1);
				bw.Write(unchecked((short)0xfffe));
				bw.Write(unchecked((short)0xfffe));
			}
			bw.Close();

			// defined names: an area of the first sheet, or #REF! for a name without cells
			for (int i = 0; i < _book.NamedRanges.Count; i++)
			{
				var named = _book.NamedRanges[i];
				var range = named.CellRange;
				string text = range == null || range.IsZero ? "#REF!"
					: SheetName(0) + "!" + CellReference.ToText(range.RowFrom, range.ColumnFrom, false, false)
						+ ":" + CellReference.ToText(range.RowTo, range.ColumnTo, false, false);
				byte[] formula = Formula(text);
				bw.Open(BiffCode.NAME);
				bw.Write((short)0);
				bw.Write((byte)0);
				bw.Write((byte)named.Name.Length);
				bw.Write((short)(formula.Length - 2));
				bw.Write(0);
				bw.Write(0);
				// the name has no count of its own here: option flags and characters
				var name = new MemoryStream();
				StringToken.WriteString(new BinaryWriter(name), named.Name);
				bw.Write(name.ToArray());
				bw.Write(Copy(formula, 2));
				bw.Close();
			}

			bw.Open(BiffCode.SST);
			bw.Write(_stringCount);
			bw.Write(_strings.Count);
			foreach (string text in _strings)
				bw.WriteString(text, false);
			bw.Close();
			WriteEOF(bw);
			return positions;
		}

		string SheetName(int index)
		{
			return "'" + _book.Sheets[index].Name.Replace("'", "''") + "'";
		}

		// Size and tokens of a formula of the book (names, external names).
		byte[] Formula(string text)
		{
			var formula = new BiffFormula(_book);
			formula.Text = text;
			return formula.Data;
		}

		static byte[] Copy(byte[] data, int from)
		{
			var bytes = new byte[data.Length - from];
			Array.Copy(data, from, bytes, 0, bytes.Length);
			return bytes;
		}

		static void WriteBOF(BiffWriter bw, short type)
		{
			bw.Open(BiffCode.BOF);
			bw.Write((short)0x0600);
			bw.Write(type);
			bw.Write((short)0x0dbb);
			bw.Write((short)0x07cc);
			bw.Write(0);
			bw.Write(0x06);
			bw.Close();
		}

		static void WriteEOF(BiffWriter bw)
		{
			bw.Open(BiffCode.EOF);
			bw.Close();
		}

		static void WriteFont(BiffWriter bw, XLFont font)
		{
			bw.Open(BiffCode.FONT);
			bw.Write((short)Math.Round(font.FontSize * 20));
			bw.Write((short)(font.Italic ? 2 : 0));
			bw.Write(XLStyle.IsTransparent(font.Color) ? (short)XLStyle.CLR_WINDOWTEXT : XLStyle.IndexFromColor(font.Color));
			bw.Write((short)(font.Bold ? 700 : 400));
			bw.Write((short)0);
			bw.Write((byte)(font.Underline ? 1 : 0));
			bw.Write((byte)0);
			bw.Write((byte)0);
			bw.Write((byte)0);
			bw.WriteString(font.FontName, true);
			bw.Close();
		}

		// An XF of font 0 with the given format, protection and parent, and "used" flags.
		static void WriteXF(BiffWriter bw, short format, short protection, int used)
		{
			bw.Open(BiffCode.XF);
			bw.Write((short)0);
			bw.Write(format);
			bw.Write(protection);
			bw.Write((byte)0x20);
			bw.Write((byte)0);
			bw.Write((byte)0);
			bw.Write((byte)used);
			bw.Write(0);
			bw.Write(0);
			bw.Write((short)0x20c0);
			bw.Close();
		}

		void WriteSheet(BiffWriter bw, XLSheet sheet)
		{
			WriteBOF(bw, 0x0010);
			int rows = 0, cols = 0, outline = 0;
			ForEachCell(sheet, (r, c, cell) =>
			{
				rows = Math.Max(rows, r + 1);
				cols = Math.Max(cols, c + 1);
			});
			for (int r = 0; r < sheet.Rows.Count; r++)
			{
				var row = sheet.Rows.Get(r);
				if (row != null)
					outline = Math.Max(outline, Math.Min(7, row.OutlineLevel));
			}

			bw.Open(BiffCode.DEFAULTROWHEIGHT);
			bw.Write((short)1);
			bw.Write((short)sheet.DefaultRowHeight);
			bw.Close();
			if (outline > 0)
			{
				bw.Open(BiffCode.GUTS);
				bw.Write((short)(outline * 12 + 17));
				bw.Write((short)0);
				bw.Write((short)(outline + 1));
				bw.Write((short)0);
				bw.Close();
			}
			bw.Open(BiffCode.WSBOOL);
			bw.Write((short)0x04c1);
			bw.Close();
			bw.Open(BiffCode.DEFCOLWIDTH);
			bw.Write((short)Math.Max(1, Math.Round(sheet.DefaultColumnWidth / TwipsPerWidth)));
			bw.Close();
			for (int c = 0; c < sheet.Columns.Count && c < 256; c++)
			{
				var col = sheet.Columns.Get(c);
				if (col == null || col.Width < 0)
					continue;
				bw.Open(BiffCode.COLINFO);
				bw.Write((short)c);
				bw.Write((short)c);
				bw.Write((ushort)Math.Min(0xffff, col.Width * 256 / TwipsPerWidth));
				bw.Write((short)15);
				bw.Write((short)0);
				bw.Write((short)0);
				bw.Close();
			}
			bw.Open(BiffCode.DIMENSIONS);
			bw.Write(0);
			bw.Write(rows);
			bw.Write((short)0);
			bw.Write((short)cols);
			bw.Write((short)0);
			bw.Close();

			for (int r = 0; r < sheet.Rows.Count && r < 65536; r++)
			{
				var row = sheet.Rows.Get(r);
				if (row == null)
					continue;
				int first = row._cells.FindIndex(cell => cell != null);
				bw.Open(BiffCode.ROW);
				bw.Write((short)r);
				bw.Write((short)Math.Max(0, first));
				bw.Write((short)(first < 0 ? 0 : Math.Min(256, row._cells.Count)));
				bw.Write((short)(row.Height >= 0 ? row.Height : sheet.DefaultRowHeight));
				bw.Write(0);
				bw.Write(Math.Min(7, Math.Max(0, row.OutlineLevel)) | (row.Collapsed ? 0x10 : 0)
					| (row.Visible ? 0 : 0x20) | (row.Height >= 0 ? 0x40 : 0) | 0x100 | (15 << 16));
				bw.Close();
			}
			ForEachCell(sheet, (r, c, cell) => WriteCell(bw, r, c, cell));

			int frozenRows = sheet.Rows.Frozen, frozenCols = sheet.Columns.Frozen;
			bool frozen = frozenRows > 0 || frozenCols > 0;
			bw.Open(BiffCode.WINDOW2);
			// grid lines, headers, zeros, outline symbols; the first sheet is selected and shown
			bw.Write((short)(0x00b6 | (frozen ? 0x0108 : 0) | (sheet == _book.Sheets[0] ? 0x0600 : 0)));
			bw.Write(0);
			bw.Write(64);
			bw.Write(0);
			bw.Write(0);
			bw.Close();
			if (frozen)
			{
				bw.Open(BiffCode.PANE);
				bw.Write((short)frozenCols);
				bw.Write((short)frozenRows);
				bw.Write((short)frozenRows);
				bw.Write((short)frozenCols);
				bw.Write((byte)(frozenRows > 0 && frozenCols > 0 ? 0 : frozenRows > 0 ? 2 : 1));
				bw.Write((byte)0);
				bw.Close();
			}
			WriteEOF(bw);
		}

		void WriteCell(BiffWriter bw, int r, int c, XLCell cell)
		{
			object value = cell.Value;
			BiffFormula formula;
			if (_formulas.TryGetValue(cell, out formula))
			{
				bw.Open(BiffCode.FORMULA);
				WriteCellStart(bw, r, c, cell);
				if (value is string)
					bw.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0xff, 0xff });
				else if (value is bool)
					bw.Write(new byte[] { 1, 0, (byte)((bool)value ? 1 : 0), 0, 0, 0, 0xff, 0xff });
				else if (value is Exception)
					bw.Write(new byte[] { 2, 0, (byte)XLCell.GetErrorCode((Exception)value), 0, 0, 0, 0xff, 0xff });
				else if (value is DateTime)
					bw.Write(((DateTime)value).ToOADate());
				else if (IsNumber(value))
					bw.Write(Convert.ToDouble(value));
				else
					bw.Write(new byte[] { 3, 0, 0, 0, 0, 0, 0xff, 0xff });
				bw.Write((short)FormulaFlags.AlwaysCalc);
				bw.Write(0);
				bw.Write(formula.Data);
				bw.Close();
				if (value is string)
				{
					bw.Open(BiffCode.STRINGRESULT);
					bw.WriteString((string)value, false);
					bw.Close();
				}
				return;
			}
			if (value is string || IsOther(value))
			{
				bw.Open(BiffCode.LABELSST);
				WriteCellStart(bw, r, c, cell);
				bw.Write(_stringIds[value.ToString()]);
			}
			else if (value is bool || value is Exception)
			{
				bw.Open(BiffCode.BOOLERR);
				WriteCellStart(bw, r, c, cell);
				bool error = value is Exception;
				bw.Write(error ? (byte)XLCell.GetErrorCode((Exception)value) : (byte)((bool)value ? 1 : 0));
				bw.Write((byte)(error ? 1 : 0));
			}
			else if (value is DateTime || IsNumber(value))
			{
				bw.Open(BiffCode.NUMBER);
				WriteCellStart(bw, r, c, cell);
				bw.Write(value is DateTime ? ((DateTime)value).ToOADate() : Convert.ToDouble(value));
			}
			else if (cell.Style != null)
			{
				bw.Open(BiffCode.BLANK);
				WriteCellStart(bw, r, c, cell);
			}
			else
				return;
			bw.Close();
		}

		void WriteCellStart(BiffWriter bw, int r, int c, XLCell cell)
		{
			bw.Write((short)r);
			bw.Write((short)c);
			bw.Write((short)XF(cell));
		}
	}
}
