using System;
using System.Text;

namespace C1.WPF.Excel
{
	// A cell position (0-based row and column); prints as A1 text.
	internal class CellReference
	{
		public CellReference(int row, int column)
		{
			Row = row;
			Column = column;
		}

		public int Row { get; private set; }
		public int Column { get; private set; }

		public override string ToString()
		{
			return ToText(Row, Column, true, true);
		}

		// A1 text of a position; '$' marks an absolute row or column. A negative row or column
		// is left out (whole columns or rows).
		internal static string ToText(int row, int col, bool rowRelative, bool colRelative)
		{
			var sb = new StringBuilder();
			if (col >= 0)
			{
				if (!colRelative)
					sb.Append('$');
				var letters = new StringBuilder();
				for (int c = col + 1; c > 0; c = (c - 1) / 26)
					letters.Insert(0, (char)('A' + (c - 1) % 26));
				sb.Append(letters);
			}
			if (row >= 0)
			{
				if (!rowRelative)
					sb.Append('$');
				sb.Append(row + 1);
			}
			return sb.ToString();
		}

		// Reads A1 text such as "$B$3", "c7", "A" (row -1) or "12" (column -1).
		internal static void Parse(string text, out int row, out int col, out bool rowRelative, out bool colRelative)
		{
			int i = 0;
			row = col = -1;
			colRelative = rowRelative = true;
			if (i < text.Length && text[i] == '$')
			{
				colRelative = false;
				i++;
			}
			for (; i < text.Length && char.IsLetter(text[i]); i++)
				col = (col + 1) * 26 + char.ToUpperInvariant(text[i]) - 'A';
			if (col < 0 && !colRelative)
			{
				colRelative = true;
				rowRelative = false;
			}
			else if (i < text.Length && text[i] == '$')
			{
				rowRelative = false;
				i++;
			}
			int start = i;
			for (; i < text.Length && char.IsDigit(text[i]); i++)
				row = (row < 0 ? 0 : row * 10) + text[i] - '0';
			if (i < text.Length || i == 0 || row == 0 || (col < 0 && row < 0) || (!rowRelative && start == i))
				throw new FormatException(C1XLBook.GetString("Invalid cell reference: ") + text);
			if (row > 0)
				row--;
		}
	}

	// A rectangle of cells from its first and last cell.
	internal class AreaReference
	{
		CellReference _first, _last;

		public AreaReference(CellReference first, CellReference last)
		{
			_first = first;
			_last = last;
		}

		// The first cell alone for a single cell, else the first and the last.
		public CellReference[] CellReferences
		{
			get
			{
				if (_first.Row == _last.Row && _first.Column == _last.Column)
					return new CellReference[] { _first };
				return new CellReference[] { _first, _last };
			}
		}

		internal bool Contains(int row, int col)
		{
			return row >= _first.Row && row <= _last.Row && col >= _first.Column && col <= _last.Column;
		}
	}
}
