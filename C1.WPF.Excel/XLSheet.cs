using System;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents a worksheet: a sparse grid of cells whose rows, columns and cells are made on demand.
	/// </summary>
	public partial class XLSheet
	{
		C1XLBook _book;
		string _name;
		XLRowCollection _rows;
		XLColumnCollection _columns;

		internal XLSheet(C1XLBook book, string name)
		{
			_book = book;
			_name = name;
			_rows = new XLRowCollection(this);
			_columns = new XLColumnCollection();
			DefaultRowHeight = 255;
			DefaultColumnWidth = 960;
		}

		/// <summary>Gets the book that contains this sheet.</summary>
		public C1XLBook Book { get { return _book; } }
		/// <summary>Gets or sets the name of this sheet.</summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		/// <summary>Gets the rows of this sheet.</summary>
		public XLRowCollection Rows { get { return _rows; } }
		/// <summary>Gets the columns of this sheet.</summary>
		public XLColumnCollection Columns { get { return _columns; } }
		/// <summary>Gets or sets the height of rows with no height of their own, in twips.</summary>
		public int DefaultRowHeight { get; set; }
		/// <summary>Gets or sets the width of columns with no width of their own, in twips.</summary>
		public int DefaultColumnWidth { get; set; }

		/// <summary>
		/// Gets the cell at the given row and column, making it (and its row and column) if needed.
		/// </summary>
		public XLCell this[int row, int col]
		{
			get
			{
				if (col < 0)
					throw new ArgumentOutOfRangeException("col");
				XLColumn column = _columns[col];
				return _rows[row].GetCell(col, true);
			}
		}

		// The cell at row, col if it was made, else null; makes nothing.
		internal XLCell GetCell(int row, int col)
		{
			var r = _rows.Get(row);
			return r == null ? null : r.GetCell(col, false);
		}
	}

	/// <summary>
	/// Represents a row of a sheet.
	/// </summary>
	public class XLRow
	{
		internal List<XLCell> _cells = new List<XLCell>();

		internal XLRow()
		{
			Height = -1;
			Visible = true;
		}

		/// <summary>Gets or sets the height in twips; negative means the sheet's default height.</summary>
		public int Height { get; set; }
		/// <summary>Gets or sets the outline (grouping) level, 0 to 7.</summary>
		public int OutlineLevel { get; set; }
		/// <summary>Gets or sets whether the row is shown.</summary>
		public bool Visible { get; set; }
		/// <summary>Gets or sets whether the outline group of this row is collapsed.</summary>
		public bool Collapsed { get; set; }

		internal XLCell GetCell(int col, bool create)
		{
			if (col < _cells.Count && _cells[col] != null)
				return _cells[col];
			if (!create)
				return null;
			while (_cells.Count <= col)
				_cells.Add(null);
			return _cells[col] = new XLCell();
		}
	}

	/// <summary>
	/// Represents a column of a sheet.
	/// </summary>
	public class XLColumn
	{
		internal XLColumn()
		{
			Width = -1;
		}

		/// <summary>Gets or sets the width in twips; negative means the sheet's default width.</summary>
		public int Width { get; set; }
	}

	/// <summary>
	/// Represents a cell: its value (null, string, bool, DateTime, a number, an error value or an
	/// <see cref="XLPictureShape"/>), its formula and its style.
	/// </summary>
	public partial class XLCell
	{
		internal XLCell()
		{
		}

		/// <summary>Gets or sets the value of the cell.</summary>
		public object Value { get; set; }
		/// <summary>Gets or sets the style of the cell (null for the default style).</summary>
		public XLStyle Style { get; set; }
		/// <summary>Gets or sets the formula of the cell, without the leading '=' (null if none).</summary>
		public string Formula { get; set; }
	}

	/// <summary>
	/// The rows of a sheet; a row is made when first asked for.
	/// </summary>
	public class XLRowCollection
	{
		XLSheet _sheet;
		List<XLRow> _rows = new List<XLRow>();

		internal XLRowCollection(XLSheet sheet)
		{
			_sheet = sheet;
		}

		/// <summary>Gets the number of rows (one more than the last row index used).</summary>
		public int Count { get { return _rows.Count; } }
		/// <summary>Gets or sets the number of frozen rows at the top of the sheet.</summary>
		public int Frozen { get; set; }

		/// <summary>Gets the row at the given index, making it if needed.</summary>
		public XLRow this[int index]
		{
			get
			{
				if (index < 0)
					throw new ArgumentOutOfRangeException("index");
				while (_rows.Count <= index)
					_rows.Add(null);
				return _rows[index] ?? (_rows[index] = new XLRow());
			}
		}

		internal XLRow Get(int index)
		{
			return index >= 0 && index < _rows.Count ? _rows[index] : null;
		}
	}

	/// <summary>
	/// The columns of a sheet; a column is made when first asked for.
	/// </summary>
	public class XLColumnCollection
	{
		List<XLColumn> _columns = new List<XLColumn>();

		internal XLColumnCollection()
		{
		}

		/// <summary>Gets the number of columns (one more than the last column index used).</summary>
		public int Count { get { return _columns.Count; } }
		/// <summary>Gets or sets the number of frozen columns at the left of the sheet.</summary>
		public int Frozen { get; set; }

		/// <summary>Gets the column at the given index, making it if needed.</summary>
		public XLColumn this[int index]
		{
			get
			{
				if (index < 0)
					throw new ArgumentOutOfRangeException("index");
				while (_columns.Count <= index)
					_columns.Add(null);
				return _columns[index] ?? (_columns[index] = new XLColumn());
			}
		}

		internal XLColumn Get(int index)
		{
			return index >= 0 && index < _columns.Count ? _columns[index] : null;
		}
	}

	/// <summary>
	/// The sheets of a book.
	/// </summary>
	public class XLSheetCollection
	{
		C1XLBook _book;
		List<XLSheet> _sheets = new List<XLSheet>();

		internal XLSheetCollection(C1XLBook book)
		{
			_book = book;
		}

		/// <summary>Gets the number of sheets.</summary>
		public int Count { get { return _sheets.Count; } }
		/// <summary>Gets the sheet at the given position.</summary>
		public XLSheet this[int index] { get { return _sheets[index]; } }
		/// <summary>Gets the position of a sheet, or -1.</summary>
		public int IndexOf(XLSheet sheet) { return _sheets.IndexOf(sheet); }

		internal XLSheet Add(string name)
		{
			var sheet = new XLSheet(_book, name);
			_sheets.Add(sheet);
			return sheet;
		}

		internal void Clear()
		{
			_sheets.Clear();
		}
	}
}
