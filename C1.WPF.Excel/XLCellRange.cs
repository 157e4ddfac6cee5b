using System;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents a rectangular range of cells; a new range with no cells is empty (IsZero).
	/// </summary>
	public class XLCellRange
	{
		/// <summary>Initializes a new empty range.</summary>
		public XLCellRange()
		{
			RowFrom = RowTo = ColumnFrom = ColumnTo = -1;
		}

		/// <summary>Initializes a range from its first and last row and column (0-based, inclusive).</summary>
		public XLCellRange(int rowFrom, int rowTo, int colFrom, int colTo)
		{
			RowFrom = Math.Min(rowFrom, rowTo);
			RowTo = Math.Max(rowFrom, rowTo);
			ColumnFrom = Math.Min(colFrom, colTo);
			ColumnTo = Math.Max(colFrom, colTo);
		}

		public int RowFrom { get; private set; }
		public int RowTo { get; private set; }
		public int ColumnFrom { get; private set; }
		public int ColumnTo { get; private set; }
		/// <summary>Gets whether the range holds no cells.</summary>
		public bool IsZero { get { return RowFrom < 0 || ColumnFrom < 0; } }
		/// <summary>Gets the number of rows in the range.</summary>
		public int RowCount { get { return IsZero ? 0 : RowTo - RowFrom + 1; } }
		/// <summary>Gets the number of columns in the range.</summary>
		public int ColumnCount { get { return IsZero ? 0 : ColumnTo - ColumnFrom + 1; } }
	}

	/// <summary>
	/// Represents a defined name of a book and the range it stands for.
	/// </summary>
	public class XLNamedRange
	{
		internal XLNamedRange(string name, XLCellRange range)
		{
			Name = name;
			CellRange = range;
		}

		public string Name { get; private set; }
		public XLCellRange CellRange { get; private set; }
	}

	/// <summary>
	/// The defined names of a book.
	/// </summary>
	public class XLNamedRangeCollection
	{
		List<XLNamedRange> _names = new List<XLNamedRange>();

		internal XLNamedRangeCollection()
		{
		}

		public int Count { get { return _names.Count; } }
		public XLNamedRange this[int index] { get { return _names[index]; } }

		/// <summary>Gets the position of the name (not case-sensitive), or -1.</summary>
		public int IndexOf(string name)
		{
			return _names.FindIndex(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Adds a defined name.</summary>
		public void Add(string name, XLCellRange range)
		{
			if (string.IsNullOrEmpty(name) || IndexOf(name) >= 0)
				throw new ArgumentException(C1XLBook.GetString("Named range names must be unique and non-empty."));
			_names.Add(new XLNamedRange(name, range ?? new XLCellRange()));
		}

		internal void Clear()
		{
			_names.Clear();
		}
	}
}
