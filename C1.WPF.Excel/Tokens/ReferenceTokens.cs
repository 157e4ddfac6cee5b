using System;
using System.IO;
using System.Text;

namespace C1.WPF.Excel.Tokens
{
	// Tokens that address cells: one cell or an area, on the formula's sheet or another (3-D),
	// real or relative to a shared formula's cell (N). Rows are 16 bits; a column field holds the
	// column in bits 0-7, "column relative" in bit 14 and "row relative" in bit 15. In N tokens a
	// relative row or column is a signed offset. The error forms (a deleted reference) print #REF!.
	// 3-D tokens name an EXTERNSHEET entry: the book writes one per sheet, in sheet order, and
	// maps a loaded file's entries through _xti.
	internal abstract class CellToken : Token
	{
		protected int[] _rows, _cols;
		protected bool[] _rowRel, _colRel;
		protected int _sheet = -1;
		bool _is3D, _isError;

		protected CellToken(C1XLBook b, byte id, int count, bool is3D, bool isError)
			: base(b, id)
		{
			_rows = new int[count];
			_cols = new int[count];
			_rowRel = new bool[count];
			_colRel = new bool[count];
			_is3D = is3D;
			_isError = isError;
			ParamClass = count == 1 ? ParamClassType.Value : ParamClassType.Ref;
		}

		public override bool IsBaseToken { get { return false; } }
		public override int Length { get { return 1 + (_is3D ? 2 : 0) + 4 * _rows.Length; } }

		// A1 text: one cell, or two joined by ':' ("A:C" and "2:5" give whole columns and rows).
		protected void Parse(string text)
		{
			string[] parts = text.Split(':');
			if (parts.Length != _rows.Length)
				throw new FormatException(C1XLBook.GetString("Invalid reference: ") + text);
			for (int i = 0; i < parts.Length; i++)
				CellReference.Parse(parts[i], out _rows[i], out _cols[i], out _rowRel[i], out _colRel[i]);
			if ((_rows[0] < 0) != (_rows[parts.Length - 1] < 0) || (_cols[0] < 0) != (_cols[parts.Length - 1] < 0) || (parts.Length == 1 && (_rows[0] < 0 || _cols[0] < 0)))
				throw new FormatException(C1XLBook.GetString("Invalid reference: ") + text);
			for (int i = 0; i < parts.Length; i++)
			{
				if (_rows[i] < 0)
					_rows[i] = i == 0 ? 0 : 0xffff;
				if (_cols[i] < 0)
					_cols[i] = i == 0 ? 0 : 0xff;
			}
		}

		protected void Read(BinaryReader br)
		{
			if (_is3D)
			{
				int ixti = br.ReadUInt16();
				_sheet = ixti < _book._xti.Count ? _book._xti[ixti] : ixti;
			}
			for (int i = 0; i < _rows.Length; i++)
				_rows[i] = br.ReadUInt16();
			for (int i = 0; i < _cols.Length; i++)
			{
				int col = br.ReadUInt16();
				_cols[i] = col & 0xff;
				_colRel[i] = (col & 0x4000) != 0;
				_rowRel[i] = (col & 0x8000) != 0;
			}
		}

		protected override void WriteData(BinaryWriter bw)
		{
			if (_is3D)
				bw.Write((ushort)_sheet);
			for (int i = 0; i < _rows.Length; i++)
				bw.Write((ushort)_rows[i]);
			for (int i = 0; i < _cols.Length; i++)
				bw.Write((ushort)((_cols[i] & 0xff) | (_colRel[i] ? 0x4000 : 0) | (_rowRel[i] ? 0x8000 : 0)));
		}

		// Copies the addresses into another token, moved by the given rows and columns where relative.
		protected T Move<T>(T tkn, int rows, int cols, bool signed) where T : CellToken
		{
			tkn.ParamClass = ParamClass;
			for (int i = 0; i < _rows.Length; i++)
			{
				tkn._rowRel[i] = _rowRel[i];
				tkn._colRel[i] = _colRel[i];
				tkn._rows[i] = _rowRel[i] ? ((signed ? (short)_rows[i] : _rows[i]) + rows) & 0xffff : _rows[i];
				tkn._cols[i] = _colRel[i] ? ((signed ? (sbyte)_cols[i] : _cols[i]) + cols) & 0xff : _cols[i];
			}
			return tkn;
		}

		public override Token Clone(C1XLBook book)
		{
			var tkn = (CellToken)base.Clone(book);
			tkn._rows = (int[])_rows.Clone();
			tkn._cols = (int[])_cols.Clone();
			tkn._rowRel = (bool[])_rowRel.Clone();
			tkn._colRel = (bool[])_colRel.Clone();
			return tkn;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			if (_is3D)
				sb.Append(SheetName(_sheet)).Append('!');
			if (_isError)
				return sb.Append("#REF!").ToString();
			for (int i = 0; i < _rows.Length; i++)
			{
				if (i > 0)
					sb.Append(':');
				sb.Append(CellReference.ToText(_rows[i], _cols[i], _rowRel[i], _colRel[i]));
			}
			return sb.ToString();
		}
	}

	// tRef (tRefErr when deleted).
	internal class ReferenceToken : CellToken
	{
		public ReferenceToken(C1XLBook b, string reference)
			: base(b, 0x24, 1, false, false)
		{
			Parse(reference);
		}

		internal ReferenceToken(C1XLBook b, byte id, BinaryReader br)
			: base(b, id, 1, false, id == 0x2A)
		{
			Read(br);
		}

		// The tRefN of this reference in a shared formula whose cell is row, column.
		public Token GetSharedReference(int row, int column)
		{
			return Move(new ReferenceNToken(_book), -row, -column, false);
		}
	}

	// tArea (tAreaErr when deleted).
	internal class AreaToken : CellToken
	{
		public AreaToken(C1XLBook b, string area)
			: base(b, 0x25, 2, false, false)
		{
			Parse(area);
		}

		internal AreaToken(C1XLBook b, byte id, BinaryReader br)
			: base(b, id, 2, false, id == 0x2B)
		{
			Read(br);
		}

		// The tAreaN of this area in a shared formula whose cell is row, column.
		public Token GetSharedArea(int row, int column)
		{
			return Move(new AreaNToken(_book), -row, -column, false);
		}
	}

	// tRefN: a reference of a shared formula, relative parts as offsets from the formula's cell.
	internal class ReferenceNToken : CellToken
	{
		internal ReferenceNToken(C1XLBook b)
			: base(b, 0x2C, 1, false, false)
		{
		}

		internal ReferenceNToken(C1XLBook b, BinaryReader br)
			: this(b)
		{
			Read(br);
		}

		// The tRef this stands for in the cell at row, column.
		public Token GetRealReference(int row, int column)
		{
			return Move(new ReferenceToken(_book, "A1"), row, column, true);
		}

		public override string ToString()
		{
			return GetRealReference(0, 0).ToString();
		}
	}

	// tAreaN: an area of a shared formula.
	internal class AreaNToken : CellToken
	{
		internal AreaNToken(C1XLBook b)
			: base(b, 0x2D, 2, false, false)
		{
		}

		internal AreaNToken(C1XLBook b, BinaryReader br)
			: this(b)
		{
			Read(br);
		}

		// The tArea this stands for in the cell at row, column.
		public Token GetRealArea(int row, int column)
		{
			return Move(new AreaToken(_book, "A1:A1"), row, column, true);
		}

		public override string ToString()
		{
			return GetRealArea(0, 0).ToString();
		}
	}

	// tRef3d: a cell on a sheet named in the reference (tRefErr3d when deleted).
	internal class Reference3DToken : CellToken
	{
		public Reference3DToken(C1XLBook b, string sheet, string reference)
			: base(b, 0x3A, 1, true, false)
		{
			_sheet = SheetIndex(sheet);
			Parse(reference);
		}

		internal Reference3DToken(C1XLBook b, byte id, BinaryReader br)
			: base(b, id, 1, true, id == 0x3C)
		{
			Read(br);
		}
	}

	// tArea3d: an area on a sheet named in the reference (tAreaErr3d when deleted).
	internal class Area3DToken : CellToken
	{
		public Area3DToken(C1XLBook b, string sheet, string area)
			: base(b, 0x3B, 2, true, false)
		{
			_sheet = SheetIndex(sheet);
			Parse(area);
		}

		internal Area3DToken(C1XLBook b, byte id, BinaryReader br)
			: base(b, id, 2, true, id == 0x3D)
		{
			Read(br);
		}

		internal XLCellRange CellRange
		{
			get { return new XLCellRange(_rows[0], _rows[1], _cols[0], _cols[1]); }
		}
	}

	// tName: a defined name of the book by its 1-based position.
	internal class NameToken : Token
	{
		public NameToken(C1XLBook b, int index)
			: this(b, index, ParamClassType.Ref)
		{
		}

		public NameToken(C1XLBook b, int index, ParamClassType paramClass)
			: base(b, 0x23)
		{
			Index = index;
			ParamClass = paramClass;
		}

		internal NameToken(C1XLBook b, BinaryReader br)
			: base(b, 0x23)
		{
			Index = br.ReadUInt16();
			br.ReadUInt16();
		}

		public int Index { get; private set; }
		public override bool IsBaseToken { get { return false; } }
		public override int Length { get { return 5; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((ushort)Index);
			bw.Write((ushort)0);
		}

		public override string ToString()
		{
			var names = _book.NamedRanges;
			return Index > 0 && Index <= names.Count ? names[Index - 1].Name : "#NAME?";
		}
	}

	// tNameX: an external name (an add-in function) by its position in the book's EXTERNNAME
	// list. The file's EXTERNSHEET entry for the add-in comes after one entry per sheet.
	internal class ExternalNameToken : Token
	{
		int _index;

		public ExternalNameToken(C1XLBook b, int sheet, int index)
			: base(b, 0x39)
		{
			_index = index;
			ParamClass = ParamClassType.Ref;
		}

		internal ExternalNameToken(C1XLBook b, BinaryReader br)
			: base(b, 0x39)
		{
			br.ReadUInt16();
			_index = br.ReadUInt16() - 1;
			br.ReadUInt16();
		}

		public override bool IsBaseToken { get { return false; } }
		public override int Length { get { return 7; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((ushort)_book.Sheets.Count);
			bw.Write((ushort)(_index + 1));
			bw.Write((ushort)0);
		}

		public override string ToString()
		{
			return _index >= 0 && _index < _book._extNames.Count ? _book._extNames[_index].Name : "#NAME?";
		}
	}

	// Tokens that point to the first cell of a shared formula, array formula or data table.
	internal abstract class AnchorToken : Token
	{
		protected AnchorToken(C1XLBook b, byte id, BinaryReader br)
			: base(b, id)
		{
			Row = br.ReadUInt16();
			Column = br.ReadUInt16();
		}

		public int Row { get; private set; }
		public int Column { get; private set; }
		public override int Length { get { return 5; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((ushort)Row);
			bw.Write((ushort)Column);
		}

		public override string ToString()
		{
			return new CellReference(Row, Column).ToString();
		}
	}

	// tExp: the cell of the shared or array formula this cell takes part in.
	internal class ExpressionToken : AnchorToken
	{
		internal ExpressionToken(C1XLBook b, BinaryReader br) : base(b, 0x01, br) { }
	}

	// tTbl: the first cell of the data table this cell takes part in.
	internal class TableToken : AnchorToken
	{
		internal TableToken(C1XLBook b, BinaryReader br) : base(b, 0x02, br) { }
	}

	// tMemFunc: the following sub-expression of the given length gives a reference.
	internal class MemoryFunctionToken : Token
	{
		public MemoryFunctionToken(C1XLBook b, int length)
			: this(b, 0x29, length)
		{
		}

		protected MemoryFunctionToken(C1XLBook b, byte id, int length)
			: base(b, id)
		{
			ExpressionLength = length;
			ParamClass = ParamClassType.Ref;
		}

		public int ExpressionLength { get; private set; }
		public override bool IsBaseToken { get { return false; } }
		public override int Length { get { return 3; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((ushort)ExpressionLength);
		}
	}

	// tMemArea, tMemErr, tMemNoMem: a sub-expression with a precomputed (or failed) result.
	internal class MemoryAreaToken : MemoryFunctionToken
	{
		internal MemoryAreaToken(C1XLBook b, byte id, BinaryReader br)
			: base(b, id, ReadLength(br))
		{
		}

		static int ReadLength(BinaryReader br)
		{
			br.ReadInt32();
			return br.ReadUInt16();
		}

		public override int Length { get { return 7; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write(0);
			base.WriteData(bw);
		}
	}
}
