using System;

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// The kind of cells a <see cref="GridPanel"/> holds; None is a hit outside every panel.
	/// </summary>
	public enum CellType { None, Cell, ColumnHeader, RowHeader, TopLeft, ColumnFooter, BottomLeft, BottomRight }

	/// <summary>
	/// The selection state of a cell or header; the cursor wins over the selection.
	/// </summary>
	public enum SelectedState { None, Selected, Cursor }

	/// <summary>
	/// How cells are selected with the mouse and keyboard.
	/// </summary>
	public enum SelectionMode { Cell, CellRange, Row, RowRange, ListBox }

	/// <summary>
	/// Cursor moves for keyboard navigation.
	/// </summary>
	public enum SelMove { None, Next, Previous, NextCell, PreviousCell, Home, End, NextPage, PreviousPage }

	/// <summary>
	/// What the Enter and Tab keys do.
	/// </summary>
	public enum KeyAction { None, MoveDown, MoveAcross, MoveAcrossOut }

	/// <summary>
	/// Whether the clipboard shortcuts copy and paste the cells' text.
	/// </summary>
	public enum ClipboardMode { None, ExcludeHeader }

	/// <summary>
	/// Which items the user may resize with the mouse.
	/// </summary>
	public enum AllowResizing { None, Columns, Rows, Both }

	/// <summary>
	/// Which items the user may reorder with the mouse.
	/// </summary>
	public enum AllowDragging { None, Columns, Rows, Both }

	/// <summary>
	/// Which grid lines the data cells draw.
	/// </summary>
	public enum GridLinesVisibility { None, Horizontal, Vertical, All }

	/// <summary>
	/// Where group header rows are placed.
	/// </summary>
	public enum GroupRowPosition { AboveData }

	/// <summary>
	/// Aggregates computed over cell ranges (group rows and column footers).
	/// </summary>
	public enum Aggregate { None, Sum, Count, Average, Maximum, Minimum, Range, Std, Var, StdPop, VarPop }

	[Flags]
	internal enum RowColFlags { Visible = 1, AllowDragging = 2, AllowResizing = 4, AllowMerging = 8, ReadOnly = 16, AllowSorting = 32, Selected = 64 }
}
