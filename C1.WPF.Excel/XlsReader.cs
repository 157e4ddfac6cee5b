/*
 * Copies the compound file's "Workbook" stream into memory and reads the globals substream first.
 * It then seeks to each sheet's recorded stream offset and reads that substream into the sheet at
 * the same position in the book. State is shared across these passes: SST strings serve LABELSST
 * cells, BOUNDSHEET offsets drive the sheet loop, and SUPBOOK flags map EXTERNSHEET entries into
 * the book's _xti list. That list is cleared before reading and again after every sheet is read.
 * NAME records are buffered and parsed only after all other global records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using C1.WPF.Excel.Tokens;
using OpenMcdf;

namespace C1.WPF.Excel
{
	// Reads an .xls file: the BIFF8 "Workbook" stream of an OLE2 compound file, its globals
	// (fonts, formats, XF styles, sheets, external and defined names, shared strings) and then
	// each sheet (column widths, rows, cells with their formulas, frozen panes).
	internal class XlsReader
	{
		// names of the built-in defined names, by their code
		static readonly string[] _builtInNames = { "Consolidate_Area", "Auto_Open", "Auto_Close", "Extract", "Database",
			"Criteria", "Print_Area", "Print_Titles", "Recorder", "Data_Form", "Auto_Activate", "Auto_Deactivate", "Sheet_Title", "_FilterDatabase" };

		C1XLBook _book;
		/// <summary>
		/// Shared strings in SST order; a LABELSST index past the end gives an empty string.
		/// </summary>
		List<string> _strings = new List<string>();
		/// <summary>
		/// Absolute stream position of each sheet's BOF, in BOUNDSHEET order.
		/// </summary>
		List<long> _offsets = new List<long>();
		// whether each SUPBOOK record is this book's own sheets
		List<bool> _supBooks = new List<bool>();

		internal XlsReader(C1XLBook book)
		{
			_book = book;
		}

		internal void Read(Stream stream)
		{
			// The whole stream is copied so that each sheet can be reached by setting an absolute
			// position; LeaveOpen keeps the caller's stream open.
			var ms = new MemoryStream();
			using (var root = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
			{
				CfbStream workbook;
				if (!root.TryOpenStream("Workbook", out workbook))
					throw new NotSupportedException(C1XLBook.GetString("Only Excel 97-2003 (BIFF8) .xls files can be read."));
				using (workbook)
					workbook.CopyTo(ms);
			}
			// Cleared so that EXTERNNAME and EXTERNSHEET entries of this file start at index zero.
			_book._extNames.Clear();
			_book._xti.Clear();
			ms.Position = 0;
			ReadGlobals(new BiffReader(ms));
			for (int i = 0; i < _offsets.Count; i++)
			{
				ms.Position = _offsets[i];
				ReadSheet(new BiffReader(ms), _book.Sheets[i]);
			}
			_book._xti.Clear();
		}

		void ReadGlobals(BiffReader br)
		{
			var names = new List<byte[]>();
			while (br.Read() && br.Code != BiffCode.EOF)
			{
				switch (br.Code)
				{
					case BiffCode.FONT:
						ReadFont(br);
						break;
					case BiffCode.FORMAT:
						short id = br.ReadInt16();
						_book._formats[id] = br.ReadString();
						break;
					case BiffCode.XF:
						_book._styles.Add(new XLStyle(_book, br));
						break;
					case BiffCode.BOUNDSHEET:
						_offsets.Add(br.ReadInt32());
						br.ReadInt16();
						_book.AddSheet(br.ReadString(br.ReadByte()));
						break;
					case BiffCode.SUPBOOK:
						br.ReadInt16();
						_supBooks.Add(br.ReadUInt16() == 0x0401);
						break;
					case BiffCode.EXTERNNAME:
						br.ReadBytes(6);
						_book._extNames.Add(new BiffExtName(_book, br.ReadString(br.ReadByte()), "#REF!"));
						break;
					case BiffCode.EXTERNSHEET:
						// Each XTI entry holds a SUPBOOK index, a first sheet and a last sheet,
						// and only the first sheet is kept. For example, entry (0, 2, 2) with
						// SUPBOOK 0 being this book gives 2. An entry for another book, or for a
						// SUPBOOK not yet read, gives -1.
						for (int n = br.ReadUInt16(); n > 0; n--)
						{
							int book = br.ReadUInt16(), first = br.ReadInt16();
							br.ReadInt16();
							_book._xti.Add(book < _supBooks.Count && _supBooks[book] ? first : -1);
						}
						break;
					case BiffCode.NAME:
						names.Add(br.ReadBytes((int)br.Size));
						break;
					case BiffCode.SST:
						br.ReadInt32();
						for (int n = br.ReadInt32(); n > 0; n--)
							_strings.Add(br.ReadString());
						break;
				}
			}
			// names last: their formulas may name sheets
			foreach (byte[] name in names)
				ReadName(name);
		}

		void ReadFont(BiffReader br)
		{
			// Size is in twentieths of a point, so 200 gives 10 pt, and a weight of 700 or more
			// counts as bold.
			float size = br.ReadUInt16() / 20f;
			bool italic = (br.ReadUInt16() & 2) != 0;
			int color = br.ReadUInt16();
			bool bold = br.ReadUInt16() >= 700;
			br.ReadUInt16();
			bool underline = br.ReadByte() != 0;
			br.ReadBytes(3);
			// The window-text color index becomes transparent, which XLFont treats as the
			// automatic color.
			var font = new XLFont(br.ReadString(br.ReadByte()), size, bold, italic, underline,
				color == XLStyle.CLR_WINDOWTEXT ? System.Windows.Media.Color.FromArgb(0, 0, 0, 0) : XLStyle.ColorFromIndex(color));
			if (_book._fonts.Count == 0)
				_book._defaultFont = font;
			// BIFF has no font 4: a copy of the first font keeps list positions equal to font indices
			if (_book._fonts.Count == 4)
				_book._fonts.Add(_book._fonts[0]);
			_book._fonts.Add(font);
		}

		// A NAME record: its text and, for a plain area or cell of a sheet, its range.
		void ReadName(byte[] data)
		{
			using (var br = new BinaryReader(new MemoryStream(data)))
			{
				// Option bit 0x20 marks a built-in name; the keyboard-shortcut byte and the 8
				// bytes after the name length and formula size are skipped.
				bool builtIn = (br.ReadUInt16() & 0x20) != 0;
				br.ReadByte();
				int length = br.ReadByte(), size = br.ReadUInt16();
				br.ReadBytes(8);
				string text = StringToken.ReadString(br, length);
				// A built-in name is stored as a one-character code, so code 6 becomes Print_Area.
				if (builtIn && text.Length == 1 && text[0] < _builtInNames.Length)
					text = _builtInNames[text[0]];
				var range = new XLCellRange();
				try
				{
					// Only a formula of exactly one Area3DToken yields a range; any other formula,
					// or one with an unsupported token, leaves the name with an empty range.
					var tokens = BiffFormula.Parse(br, _book, size).ToArray();
					if (tokens.Length == 1 && tokens[0] is Area3DToken)
						range = ((Area3DToken)tokens[0]).CellRange;
				}
				catch (NotSupportedException)
				{
				}
				// names local to a sheet may repeat a global one
				string unique = text;
				// A repeated "Print_Area" becomes "Print_Area_2", then "Print_Area_3", and so on.
				for (int n = 2; _book.NamedRanges.IndexOf(unique) >= 0; n++)
					unique = text + "_" + n;
				_book.NamedRanges.Add(unique, range);
			}
		}

		void ReadSheet(BiffReader br, XLSheet sheet)
		{
			bool frozen = false;
			// the sheet's own BOF
			br.Read();
			while (br.Read() && br.Code != BiffCode.EOF)
			{
				switch (br.Code)
				{
					case BiffCode.BOF:
						// an embedded chart's substream: its records (cached series values among them) are not the sheet's
						while (br.Read() && br.Code != BiffCode.EOF)
						{
						}
						break;
					case BiffCode.DEFCOLWIDTH:
						sheet.DefaultColumnWidth = (int)(br.ReadUInt16() * XlsxWriter.TwipsPerWidth);
						break;
					case BiffCode.DEFAULTROWHEIGHT:
						br.ReadUInt16();
						sheet.DefaultRowHeight = br.ReadUInt16();
						break;
					case BiffCode.COLINFO:
						int first = br.ReadUInt16(), last = br.ReadUInt16(), width = br.ReadUInt16();
						// Width is in 1/256 of a character, so 2560 gives 10 times TwipsPerWidth;
						// columns past 255 are ignored.
						for (int c = first; c <= last && c < 256; c++)
							sheet.Columns[c].Width = (int)Math.Round(width * XlsxWriter.TwipsPerWidth / 256.0);
						break;
					case BiffCode.ROW:
						var row = sheet.Rows[br.ReadUInt16()];
						br.ReadInt32();
						// Bit 15 is masked off the height.
						int height = br.ReadUInt16() & 0x7fff;
						br.ReadInt32();
						int options = br.ReadInt32();
						// The height applies only when option bit 0x40 is set; otherwise the row
						// keeps -1, the sheet default. The low 3 bits give the outline level, 0x10
						// marks collapsed and 0x20 marks hidden.
						if ((options & 0x40) != 0)
							row.Height = height;
						row.OutlineLevel = options & 7;
						row.Collapsed = (options & 0x10) != 0;
						row.Visible = (options & 0x20) == 0;
						break;
					case BiffCode.WINDOW2:
						// PANE split counts are applied only when WINDOW2 flag 0x08 marks frozen
						// panes; the column count comes first, then the row count.
						frozen = (br.ReadUInt16() & 0x08) != 0;
						break;
					case BiffCode.PANE:
						if (frozen)
						{
							sheet.Columns.Frozen = br.ReadUInt16();
							sheet.Rows.Frozen = br.ReadUInt16();
						}
						break;
					case BiffCode.NUMBER:
					case BiffCode.RK:
					case BiffCode.LABELSST:
					case BiffCode.LABEL:
					case BiffCode.BOOLERR:
					case BiffCode.BLANK:
					case BiffCode.FORMULA:
						ReadCell(br, sheet);
						break;
					case BiffCode.MULRK:
					case BiffCode.MULBLANK:
						int r = br.ReadUInt16(), col = br.ReadUInt16();
						// Entries run until the last 2 bytes, which hold the last column. MULRK
						// entries are an XF plus an RK value, while MULBLANK entries are an XF
						// only.
						for (; br.Position < br.Size - 2; col++)
						{
							var cell = Cell(sheet, r, col, br.ReadUInt16());
							if (br.Code == BiffCode.MULRK)
								SetNumber(cell, RK(br.ReadInt32()));
						}
						break;
				}
			}
		}

		XLCell Cell(XLSheet sheet, int row, int col, int xf)
		{
			var cell = sheet[row, col];
			// XF indices up to 15, and indices past the styles read, leave Style null.
			if (xf > 15 && xf < _book._styles.Count)
				cell.Style = _book._styles[xf];
			return cell;
		}

		void ReadCell(BiffReader br, XLSheet sheet)
		{
			int row = br.ReadUInt16(), col = br.ReadUInt16();
			var cell = Cell(sheet, row, col, br.ReadUInt16());
			switch (br.Code)
			{
				case BiffCode.NUMBER:
					SetNumber(cell, br.ReadDouble());
					break;
				case BiffCode.RK:
					SetNumber(cell, RK(br.ReadInt32()));
					break;
				case BiffCode.LABELSST:
					int index = br.ReadInt32();
					cell.Value = index < _strings.Count ? _strings[index] : string.Empty;
					break;
				case BiffCode.LABEL:
					cell.Value = br.ReadString();
					break;
				case BiffCode.BOOLERR:
					byte value = br.ReadByte();
					// The first byte is the value and the second is the error flag: an error gives
					// an exception value, otherwise the value byte gives a bool.
					cell.Value = br.ReadByte() != 0 ? XLCell.GetErrorValue(value) : (object)(value != 0);
					break;
				case BiffCode.FORMULA:
					BiffFormula formula;
					try
					{
						formula = new BiffFormula(sheet, br);
					}
					catch (NotSupportedException)
					{
						// tokens this library does not know: the cached number alone
						br.Position = 12;
						if (br.ReadUInt16() != 0xffff)
						{
							br.Position = 6;
							SetNumber(cell, br.ReadDouble());
						}
						break;
					}
					// A formula that is not a table formula records its own cell as the shared
					// anchor.
					if (!formula.IsTable)
					{
						formula.SharedRow = row;
						formula.SharedColumn = col;
					}
					// Shared parents and main table formulas are kept per sheet, so other cells
					// can find them by range.
					if (formula.IsParentShared)
						sheet._sharedFormulas.Add(formula);
					else if (formula.IsMainTable)
						sheet._tableFormulas.Add(formula);
					cell.Formula = formula.Text;
					if (formula.Value is double)
						SetNumber(cell, (double)formula.Value);
					else
						cell.Value = formula.Value;
					break;
			}
		}

		// A number, as a date where the cell's format is a date format.
		static void SetNumber(XLCell cell, double number)
		{
			// The bounds are the open interval DateTime.FromOADate accepts; numbers outside it
			// stay doubles.
			cell.Value = cell.Style != null && cell.Style._isDateFormat && number > -657435 && number < 2958466
				? (object)DateTime.FromOADate(number) : number;
		}

		// An RK number: a 30-bit integer or the high 30 bits of a double, divided by 100 if flagged.
		static double RK(int rk)
		{
			// For rk = 403, bit 1 marks an integer, 403 >> 2 = 100, and bit 0 divides by 100 to
			// give 1. The arithmetic shift keeps negative integers negative.
			double value = (rk & 2) != 0 ? rk >> 2 : BitConverter.Int64BitsToDouble((long)(rk & ~3) << 32);
			return (rk & 1) != 0 ? value / 100 : value;
		}
	}
}
