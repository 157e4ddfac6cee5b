using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.Util;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace C1.WPF.FlexGrid
{
	/// <summary>
	/// Represents a class that is able to create cell elements for a FlexGrid.
	/// </summary>
	public class CellFactory : ICellFactory
	{
		// fields
		static Thickness _padding = new Thickness(4, 0, 4, 0);
		static Thickness _bdrFixed = new Thickness(0, 0, 1, 1);
		static Thickness _brdrV = new Thickness(0, 0, 1, 0);
		static Thickness _brdrH = new Thickness(0, 0, 0, 1);
		static Thickness _brdrA = new Thickness(0, 0, 1, 1);
		static Thickness _brdrN = C1.Util.Util.ThicknessEmpty;
		static Brush _brBlack = new SolidColorBrush(Colors.Black);
		static Brush _brBlue = new SolidColorBrush(Color.FromArgb(255, 100, 150, 200));
		static Brush _brOpaque = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
		static Brush _brTransparent = new SolidColorBrush(Colors.Transparent);
		static BitmapImage _imgError = null;

		#region ** cell creation

		/// <summary>
		/// Creates and returns an element for a cell in a FlexGrid.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the cell.</param>
		/// <param name="cellType">The type of cell to create.</param>
		/// <param name="range">The range of cells to create.</param>
		/// <returns>An element that represents the cell.</returns>
		public virtual FrameworkElement CreateCell(C1FlexGrid grid, CellType cellType, CellRange range)
		{
			// create cell container
			var bdr = CreateCellBorder(grid, cellType, range);
			// Invalid ranges still get a styled, empty border, so the caller always receives an
			// element.
			if (!range.IsValid)
				return bdr;

			// add content to cell container
			switch (cellType)
			{
				case CellType.Cell:
					CreateCellContent(grid, bdr, range);
					break;
				case CellType.ColumnHeader:
					CreateColumnHeaderContent(grid, bdr, range);
					break;
				case CellType.ColumnFooter:
					CreateColumnFooterContent(grid, bdr, range);
					break;
				case CellType.RowHeader:
					CreateRowHeaderContent(grid, bdr, range);
					break;
				case CellType.TopLeft:
					CreateTopLeftContent(grid, bdr, range);
					break;
				case CellType.BottomLeft:
					CreateBottomLeftContent(grid, bdr, range);
					break;
			}

			// apply cell styles
			ApplyCellStyles(grid, cellType, range, bdr);

			// done
			return bdr;
		}
		/// <summary>
		/// Creates and returns an element to edit a cell in a FlexGrid.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the cell editor.</param>
		/// <param name="cellType">The type of cell to create an editor for.</param>
		/// <param name="range">The cell to create an editor for.</param>
		/// <returns>An element used to edit the given cell.</returns>
		public virtual FrameworkElement CreateCellEditor(C1FlexGrid grid, CellType cellType, CellRange range)
		{
			// create cell container
			var bdr = CreateCellBorder(grid, cellType, range);
			
			// use active editing background
			if (grid.EditorBackground != null)
				bdr.Background = grid.EditorBackground;

			// invalid range, no editing
			if (!grid.IsRangeValid(range))
				return bdr;

			// add content to cell container
			CreateCellContentEditor(grid, bdr, range);

			// apply cell styles
			ApplyCellStyles(grid, cellType, range, bdr);

			// paint cell content as group header
			var gr = grid.Rows[range.Row] as GroupRow;
			// Only group rows get an expand/collapse glyph, and only in the first visible column
			// or before it, so the tree icon is not repeated in every cell of the row.
			if (gr != null && range.Column <= grid.Columns.FirstVisibleIndex)
			{
				var glyph = GetGlyphTree(gr, gr.IsCollapsed, grid.Foreground);
				var content = bdr.Child;
				SetBorderContent(bdr, glyph, content, 0);
			}

			// done
			return bdr;
		}
		/// <summary>
		/// Apply the proper style to a cell element; called when cells are created or when cell content is changed.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> that owns the cell.</param>
		/// <param name="cellType">The type of cell to style.</param>
		/// <param name="range">The cell to style.</param>
		/// <param name="bdr">The element to apply the style to.</param>
		public virtual void ApplyCellStyles(C1FlexGrid grid, CellType cellType, CellRange range, Border bdr)
		{
			switch (cellType)
			{
				case CellType.Cell:
					var row = grid.Rows[range.Row] as GroupRow;
					// Group-row content in the first visible column is left-aligned so that it reads
					// next to the tree glyph, whatever alignment the column uses.
					if (row != null && range.Column <= grid.Columns.FirstVisibleIndex)
					{
						var fe = bdr.Child as FrameworkElement;
						if (fe != null)
						{
							fe.HorizontalAlignment = HorizontalAlignment.Left;
						}
					}
					break;
			}
		}
		/// <summary>
		/// Destroys a cell element (for derivation).
		/// </summary>
		/// <param name="grid">The FlexGrid that owns the cell</param>
		/// <param name="cellType">The type of cell being destroyed.</param>
		/// <param name="cell">The element that represents the cell.</param>
		public virtual void DisposeCell(C1FlexGrid grid, CellType cellType, FrameworkElement cell)
		{
			var bdr = cell as Border;
			if (bdr != null)
			{
				// Removing a handler that was never added has no effect, so this also holds for
				// cells that never had a checkbox.
				bdr.MouseLeftButtonDown -= new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
			}
		}
		/// <summary>
		/// Creates a <see cref="Border"/> element to act as parent for a cell element.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="cellType">The type of cell being created.</param>
		/// <param name="range">The cell being created.</param>
		/// <returns>A border element to be used as a parent for a cell in a FlexGrid.</returns>
		public virtual Border CreateCellBorder(C1FlexGrid grid, CellType cellType, CellRange range)
		{
			// create element
			var bdr = new Border();

			// apply cell-specific formatting
			switch (cellType)
			{
				// data
				case CellType.Cell:

					// set data context of cell to data item
					bdr.DataContext = grid.Rows[range.Row].DataItem;

					// apply row foreground/background and thickness
					bdr.Background = range.Row % 2 == 0 || range.RowSpan > 1 || grid.AlternatingRowBackground == null ? grid.RowBackground : grid.AlternatingRowBackground;
					// Group rows override the row background, and the selection and cursor brushes
					// below override both.
					if (grid.Rows[range.Row] is GroupRow && grid.GroupRowBackground != null)
					{
						bdr.Background = grid.GroupRowBackground;
					}

					// apply background for selected/cursor cells
					switch (grid.GetSelectedState(range))
					{
						case SelectedState.Cursor:
							if (grid.CursorBackground != null)
							{
								bdr.Background = grid.CursorBackground;
							}
							break;
						case SelectedState.Selected:
							if (grid.SelectionBackground != null)
							{
								bdr.Background = grid.SelectionBackground;
							}
							break;
					}

					// thickness depends on grid lines and whether this is a group row
					bdr.BorderThickness = GetBorderThickness(grid, range);
					bdr.BorderBrush = grid.GridLinesBrush;
					bdr.Padding = GetCellPadding(grid, grid.Cells, range);
					break;

				// column headers/footers
				case CellType.ColumnHeader:
				case CellType.ColumnFooter:
					bdr.BorderThickness = _bdrFixed;
					bdr.BorderBrush = grid.HeaderGridLinesBrush;
					bdr.Padding = GetCellPadding(grid, grid.ColumnHeaders, range);
					// The selected header background applies only to column headers (never
					// footers) whose column is selected; the row value -1 asks about the whole
					// column.
					bdr.Background = cellType == CellType.ColumnFooter || grid.ColumnHeaderSelectedBackground == null || grid.GetSelectedState(new CellRange(-1, range.Column)) == SelectedState.None
						? grid.ColumnHeaderBackground : grid.ColumnHeaderSelectedBackground;
					break;

				// row headers/footers
				case CellType.RowHeader:
				case CellType.BottomLeft:
					bdr.BorderThickness = _bdrFixed;
					bdr.BorderBrush = grid.HeaderGridLinesBrush;
					bdr.Padding = _padding;
					// In the same way, the row value -1 is replaced by a column value of -1 to ask
					// whether the whole row is selected; bottom-left cells never use the selected
					// brush.
					bdr.Background = cellType == CellType.BottomLeft || grid.RowHeaderSelectedBackground == null || grid.GetSelectedState(new CellRange(range.Row, -1)) == SelectedState.None
						? grid.RowHeaderBackground : grid.RowHeaderSelectedBackground;
					break;

				// top-left cells
				case CellType.TopLeft:
					bdr.Background = grid.TopLeftCellBackground;
					bdr.BorderThickness = _bdrFixed;
					bdr.BorderBrush = grid.HeaderGridLinesBrush;
					bdr.Padding = _padding;
					break;

				// bottom-right cells
				case CellType.BottomRight:
					bdr.Background = grid.BottomRightCellBackground;
					bdr.BorderThickness = _bdrFixed;
					bdr.BorderBrush = grid.HeaderGridLinesBrush;
					break;
			}

			// ensure we can support language-dependent property
			bdr.Language = grid.Language;

			// done
			return bdr;
		}

		/// <summary>
		/// Gets the padding to use for a cell.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="panel">The panel containing the cell.</param>
		/// <param name="range">The cell being created.</param>
		/// <returns>A <see cref="Thickness"/> containing the padding values.</returns>
		public virtual Thickness GetCellPadding(C1FlexGrid grid, GridPanel panel, CellRange range)
		{
			var padding = _padding;
			// MaxGroupLevel is -1 when there are no groups; otherwise the first visible column is
			// indented by tree level so that text lines up under the tree glyphs.
			if (grid.Rows.MaxGroupLevel > -1)
			{
				var gr = panel.Rows[range.Row] as GroupRow;
				if (range.Column <= panel.Columns.FirstVisibleIndex)
				{
					// Group rows indent by their own level (negative levels count as 0); data rows
					// indent one level deeper than the deepest group. For example, with
					// MaxGroupLevel 1 and TreeIndent 14, a data row gets 4 + 14 * 2 = 32 left
					// padding.
					int level = gr != null ? Math.Max(0, gr.Level) : grid.Rows.MaxGroupLevel + 1;
					padding.Left += grid.TreeIndent * level;
				}
			}
			return padding;
		}

		/// <summary>
		/// Gets the border thickness to use for a cell.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="range">The cell being created.</param>
		/// <returns>A <see cref="Thickness"/> containing the border values.</returns>
		public virtual Thickness GetBorderThickness(C1FlexGrid grid, CellRange range)
		{
			var isGroupRow = grid.Rows[range.Row] is GroupRow;
			switch (grid.GridLinesVisibility)
			{
				case GridLinesVisibility.Vertical:
					// Group rows always keep a horizontal line, even when only vertical lines or
					// no lines are shown, so groups stay visually separated.
					return isGroupRow ? _brdrA : _brdrV;
				case GridLinesVisibility.Horizontal:
					return _brdrH;
				case GridLinesVisibility.All:
					return _brdrA;
				default:
					return isGroupRow ? _brdrH : _brdrN;
			}
		}

		#endregion

		#region ** content creation

		/// <summary>
		/// Creates the elements that go inside the column header cells.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateColumnHeaderContent(C1FlexGrid grid, Border bdr, CellRange range)
		{
			// create content
			var tb = new TextBlock();
			tb.VerticalAlignment = VerticalAlignment.Center;
			bdr.Child = tb;

			// set text (from column header cell, or column header)
			object text = grid.ColumnHeaders[range.Row, range.Column];
			if (text != null)
			{
				tb.Text = text.ToString();
			}
			// Falls back to the column's header only for the first header row, and only when the
			// header cell has no text of its own.
			if (string.IsNullOrEmpty(tb.Text) && range.Row == 0)
			{
				tb.Text = grid.Columns[range.Column].GetHeader();
			}

			// apply style and custom header font
			if (grid.ColumnHeaderForeground != null)
			{
				tb.Foreground = grid.ColumnHeaderForeground;
			}
			if (grid.HeaderFontWeight != null)
			{
				tb.FontWeight = grid.HeaderFontWeight.Value;
			}
			ApplyCellStyles(grid, grid.ColumnHeaders, range, bdr, false);

			// add content for sort symbol if this is the sort row
			if (grid.ShowSort && IsSortSymbolRow(grid, range))
			{
				// The sort state is read from the grid that owns the columns, which may not be
				// this grid, for example when the header panel belongs to a different grid.
				var owner = grid.Columns.Count > 0 ? grid.Columns[0].Grid : grid;
				var sd = owner.GetColumnSort(range.Column);
				if (sd != null)
				{
					var glyph = GetGlyphSort(sd.Value, tb.Foreground);
					SetBorderContent(bdr, tb, glyph, 1);
				}
			}

			// paint outline bar if this is the bottom-left cell
			if (grid.ShowOutlineBar 
				&& range.Row == grid.ColumnHeaders.Rows.Count - 1
				&& range.Column <= grid.Columns.FirstVisibleIndex)
			{
				var levels = grid.Rows.MaxGroupLevel + 1;
				if (levels > 0)
				{
					BuildOutlineBar(bdr, grid, levels);
				}
			}
		}
		private void BuildOutlineBar(Border bdr, C1FlexGrid grid, int levels)
		{
			// The current content is detached before being moved into column levels of the new
			// grid, after one fixed-width button per outline level.
			var content = bdr.Child;
			bdr.Child = null;
			var grid2 = new System.Windows.Controls.Grid();
			// The loop runs levels + 1 times: columns 0 to levels - 1 hold buttons, and the last
			// column holds the original header content.
			for (int i = 0; i <= levels; i++)
			{
				var cd = new ColumnDefinition();
				grid2.ColumnDefinitions.Add(cd);
				if (i < levels)
				{
					cd.Width = new GridLength(grid.TreeIndent);
					var border = BuildOutlineButton(grid, i);
					border.SetValue(System.Windows.Controls.Grid.ColumnProperty, i);
					grid2.Children.Add(border);
				}
				else if (content != null)
				{
					content.SetValue(System.Windows.Controls.Grid.ColumnProperty, i);
					grid2.Children.Add(content);
				}
			}
			// The bar resets the header padding, replacing any padding set before.
			bdr.Padding = _padding;
			bdr.Child = grid2;
		}
		private FrameworkElement BuildOutlineButton(C1FlexGrid grid, int level)
		{
			// create border
			var bdr = new Border();
			bdr.BorderThickness = new Thickness(0, 0, 1, 0);
			bdr.BorderBrush = grid.HeaderGridLinesBrush;
			bdr.MouseLeftButtonDown += (s, e) =>
			{
				e.Handled = true;
				// Clicking button i collapses groups to level i; the label shows i + 1, so the
				// levels read as 1-based.
				grid.CollapseGroupsToLevel(level);
			};
			bdr.MouseEnter += (s, e) =>
			{
				var tb = bdr.Child as TextBlock;
				// These handlers assume the child is the TextBlock set below.
				tb.Opacity = 1;
			};
			bdr.MouseLeave += (s, e) =>
			{
				var tb = bdr.Child as TextBlock;
				tb.Opacity = 0.4;
			};

			// create content as TextBlock
			var tb2 = new TextBlock();
			tb2.Opacity = 0.4;
			tb2.Foreground = grid.Foreground;
			tb2.Text = string.Format("{0}", level + 1);
			tb2.VerticalAlignment = VerticalAlignment.Center;
			tb2.HorizontalAlignment = HorizontalAlignment.Center;
			bdr.Child = tb2;

			return bdr;
		}
		/// <summary>
		/// Puts e1 in column 0 and e2 in column 1 of a new grid; autoCol picks which column sizes
		/// to its content while the other takes the rest. For example, autoCol 0 keeps a tree glyph
		/// narrow beside the cell text, and autoCol 1 keeps a sort arrow narrow after the header
		/// text.
		/// </summary>
		private void SetBorderContent(Border bdr, UIElement e1, UIElement e2, int autoCol)
		{
			var g = new System.Windows.Controls.Grid();
			// A transparent background, unlike null, lets the whole grid area receive mouse input.
			g.Background = _brTransparent;
			g.ColumnDefinitions.Add(new ColumnDefinition());
			g.ColumnDefinitions.Add(new ColumnDefinition());
			g.ColumnDefinitions[autoCol].Width = new GridLength(1, GridUnitType.Auto);
			// The existing child is detached first, because an element passed in as e1 or e2 may
			// still be the border's child and can have only one visual parent.
			bdr.Child = null;
			g.Children.Add(e1);
			g.Children.Add(e2);
			e2.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
			bdr.Child = g;
		}

		/// <summary>
		/// Determines whether a given cell hold the header sort symbol.
		/// </summary>
		/// <param name="grid">The <see cref="C1FlexGrid"/> to examine.</param>
		/// <param name="range">The cell to examine.</param>
		/// <returns>True if the cell hold the header sort symbol, false otherwise.</returns>
		public virtual bool IsSortSymbolRow(C1FlexGrid grid, CellRange range)
		{
			// Only the last column-header row shows the sort arrow; a range spanning down to that
			// row also qualifies.
			return range.BottomRow == grid.ColumnHeaders.Rows.Count - 1;
		}
		/// <summary>
		/// Creates the elements that go inside the row header cells.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateRowHeaderContent(C1FlexGrid grid, Border bdr, CellRange range)
		{
			// create content
			var text = grid.RowHeaders[range.Row, range.Column];
			if (text != null)
			{
				// set cell content
				var tb = new TextBlock();
				tb.VerticalAlignment = VerticalAlignment.Center;
				tb.Text = text.ToString();
				bdr.Child = tb;

				// apply style and custom header font
				if (grid.RowHeaderForeground != null)
				{
					tb.Foreground = grid.RowHeaderForeground;
				}
				if (grid.HeaderFontWeight != null)
				{
					tb.FontWeight = grid.HeaderFontWeight.Value;
				}
			}
			ApplyCellStyles(grid, grid.RowHeaders, range, bdr, false);
		}

		/// <summary>
		/// Creates the elements that go inside the top-left cell.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateTopLeftContent(C1FlexGrid grid, Border bdr, CellRange range)
		{
			// get text from top-left cell
			var text = grid.TopLeftCells[range.Row, range.Column];
			if (text != null)
			{
				// create content
				var tb = new TextBlock();
				tb.VerticalAlignment = VerticalAlignment.Center;
				tb.Text = text.ToString();
				bdr.Child = tb;

				// apply style and custom content
				if (grid.ColumnHeaderForeground != null)
				{
					tb.Foreground = grid.ColumnHeaderForeground;
				}
				if (grid.HeaderFontWeight != null)
				{
					tb.FontWeight = grid.HeaderFontWeight.Value;
				}
			}
			ApplyCellStyles(grid, grid.TopLeftCells, range, bdr, false);
		}

		/// <summary>
		/// Creates the elements that go inside the data cells.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateCellContent(C1FlexGrid grid, Border bdr, CellRange range)
		{
			CreateCellContent(grid, grid.Cells, bdr, range);
		}
		/// <summary>
		/// Creates the elements that go inside the column footers cells.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateColumnFooterContent(C1FlexGrid grid, Border bdr, CellRange range)
		{
			CreateCellContent(grid, grid.ColumnFooters, bdr, range);
		}
		/// <summary>
		/// Creates the elements that go inside the bottom-left cells.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateBottomLeftContent(C1FlexGrid grid, Border bdr, CellRange range)
		{
			CreateCellContent(grid, grid.BottomLeftCells, bdr, range);
		}
		private void CreateCellContent(C1FlexGrid grid, GridPanel panel, Border bdr, CellRange range)
		{
			// get the row, column, data
			var row = panel.Rows[range.Row];
			var col = panel.Columns[range.Column];

			// use templates if possible
			var gr = row as GroupRow;
			// Templates apply only to bound rows in the data panel; the padding is cleared so that
			// the template controls its own layout, but the tree icon is still added.
			if (row.DataItem != null && col.CellTemplate != null && panel.CellType == CellType.Cell)
			{
				bdr.Padding = C1.Util.Util.ThicknessEmpty;
				bdr.Child = col.CellTemplate.LoadContent() as UIElement;
				AddTreeIcon(grid, range, bdr);
				return;
			}

			// get the cell binding
			Binding b = row.DataItem != null ? col.Binding : null;

			// get the data (if there's a binding, we don't need it)
			object data = row.DataItem == null ? panel[range.Row, range.Column] : null;

			// test if the grid has a child items property
			bool hasChildItems = grid.GetChildItemsPropertyInfo() != null;

			// bind to the group name if present
			if (gr != null && gr.Group != null && data == null && hasChildItems == false && range.Column <= grid.Columns.FirstVisibleIndex)
			{
				b = new Binding();
				b.Source = gr.Group;
				b.Converter = grid.GroupHeaderConverter;
				b.ConverterParameter = row;
			}

			// use cursor/selection foreground brushes
			Brush fg = GetForegroundBrush(grid, row, range);

			// create the content using the proper control
			var tb = (TextBlock)null;
			var cb = (CheckBox)null;
			var dataType = col.DataType;
			// Group rows get checkboxes only in tree mode; otherwise they always show text.
			if (gr == null || hasChildItems)
			{
				if (dataType == typeof(bool) || dataType == typeof(bool?))
				{
					cb = new CheckBox();
					cb.IsThreeState = dataType == typeof(bool?);
					cb.HorizontalAlignment = HorizontalAlignment.Center;
					cb.VerticalAlignment = VerticalAlignment.Center;
					// The display checkbox ignores clicks and takes no focus; toggling goes
					// through bdr_MouseLeftButtonDown so that the change happens inside an edit
					// session.
					cb.IsHitTestVisible = false;
					cb.IsTabStop = false;
					if (fg != null) cb.Foreground = fg;
					// The transparent background makes the whole cell area hit-testable, so the
					// border's mouse handler receives clicks around the checkbox too.
					var g = new System.Windows.Controls.Grid()
					{
						Background = new SolidColorBrush(Colors.Transparent)
					};
					g.Children.Add(cb);
					bdr.Child = g;
					if (b != null)
					{
						cb.SetBinding(ToggleButton.IsCheckedProperty, b);
					}
					else
					{
						// A value that is not a bool becomes null, which shows as indeterminate or
						// unchecked.
						cb.IsChecked = data as bool?;
					}
					// This handler must be removed in DisposeCell, which unhooks it from any
					// Border passed in.
					bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
				}
			}
			if (cb == null)
			{
				tb = new TextBlock();
				tb.VerticalAlignment = VerticalAlignment.Center;
				if (fg != null)
				{
					tb.Foreground = fg;
				}
				bdr.Child = tb;
				if (b != null)
				{
					tb.SetBinding(TextBlock.TextProperty, b);

					// align numbers to the right
					if (col.PropertyInfo != null && AlignRight(row, col, col.PropertyInfo.PropertyType))
					{
						tb.HorizontalAlignment = HorizontalAlignment.Right;
						tb.TextAlignment = TextAlignment.Right;
					}
				}
				else if (data != null)
				{
					tb.Text = row.GetDataFormatted(col);

					// align numbers to the right
					if (AlignRight(row, col, data.GetType()))
					{
						tb.HorizontalAlignment = HorizontalAlignment.Right;
						tb.TextAlignment = TextAlignment.Right;
					}
				}
			}

			// apply alignment and theme
			ApplyCellStyles(grid, panel, range, bdr, false);

			// special stuff
			if (panel.CellType == CellType.Cell)
			{
				// show DDL if grid has data context
				if (tb != null && grid.GetSelectedState(range) == SelectedState.Cursor)
				{
					var cv = col.ValueConverter as ColumnValueConverter;
					if (cv != null && cv.Values != null && cv.Values.Count > 0 && grid.AllowEditing(range.Row, range.Column))
					{
						ShowDropDownButton(grid, bdr);
					}
				}

				// show tree icon if necessary
				AddTreeIcon(grid, range, bdr);
			}
		}

		/// <summary>
		/// Returns a BitmapImage used to indicate an error.
		/// </summary>
		/// <returns>Returns the BitmapImage used to indicate an error in the FlexGrid.</returns>
		public virtual BitmapImage GetErrorImage()
		{
			return _imgError;
		}

		Brush GetForegroundBrush(C1FlexGrid grid, Row r, CellRange range)
		{
			// look for style attributes
			Brush fg = null;
			if (r is GroupRow)
			{
				fg = grid.GroupRowForeground;
			}
			if (r.GridPanel.CellType == CellType.Cell)
			{
				switch (grid.GetSelectedState(range))
				{
					case SelectedState.Cursor:
						// The cursor cell falls back to the selection foreground when there is no
						// cursor foreground; for group rows, selection colours override
						// GroupRowForeground.
						fg = grid.CursorForeground ?? grid.SelectionForeground;
						break;
					case SelectedState.Selected:
						fg = grid.SelectionForeground;
						break;
				}
			}

			// done
			return fg;
		}
		void AddTreeIcon(C1FlexGrid grid, CellRange range, Border bdr)
		{
			var gr = grid.Rows[range.Row] as GroupRow;
			if (gr != null && range.Column <= grid.Columns.FirstVisibleIndex)
			{
				Brush fg = GetForegroundBrush(grid, gr, range);
				if (fg == null) fg = grid.Foreground;
				var glyph = GetGlyphTree(gr, gr.IsCollapsed, fg);
				var content = bdr.Child;
				SetBorderContent(bdr, glyph, content, 0);
			}
		}
		private bool AlignRight(Row r, Column c, Type t)
		{
			// Numbers are right-aligned only when neither the row nor the column sets an alignment
			// and the column has no value list; values with a list show as text labels.
			if (r.HorizontalAlignment == null && c.HorizontalAlignment == null && C1FlexGrid.IsNumeric(t))
			{
				var cv = c.ValueConverter as ColumnValueConverter;
				if (cv == null || cv.Values == null)
				{
					return true;
				}
			}
			return false;
		}
		private void ShowDropDownButton(C1FlexGrid grid, Border bdr)
		{
			// remember content first
			var content = bdr.Child;

			// create outside grid
			var g = new System.Windows.Controls.Grid();
			g.Background = null;
			g.ColumnDefinitions.Add(new ColumnDefinition());
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

			// create drop-down button
			var ddb = C1FlexComboBox.CreateDropDownButton();
			ddb.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
			ddb.MouseLeftButtonDown += (s, e) =>
			{
				// After editing starts, the combo's drop-down is opened on a later dispatcher
				// pass, once the editor has been added and can take focus; focus is set again at
				// that point.
				grid.StartEditing(false);
				var bdr0 = grid.ActiveEditor as Border;
				if (bdr0 != null && bdr0.Child is C1FlexComboBox)
				{
					var cmb = bdr0.Child as C1FlexComboBox;
					cmb.Focus();
					cmb.Dispatcher.BeginInvoke(new Action(() =>
					{
						cmb.Focus();							
						cmb.IsDroppedDown = true;
					}));

				}
			};

			// adjust padding and add content
			bdr.Padding = new Thickness(bdr.Padding.Left, 0, bdr.Padding.Right - 2, 0);
			bdr.Child = g;
			g.Children.Add(content);
			g.Children.Add(ddb);
		}

		/// <summary>
		/// Runs for every data cell that hosts a checkbox, because the display checkbox is not
		/// hit-testable; a click inside its bounds starts editing and then toggles the checkbox in
		/// the new editor, so one click changes the value.
		/// </summary>
		void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// see if we have a cell with a checkbox
			var bdr = sender as Border;
			var cb = bdr.GetFirstChildOfType<CheckBox>();
			if (cb != null)
			{
				var grid = bdr.GetParentOfType<C1FlexGrid>();
				var pt = e.GetPosition(cb);
				// The point is relative to the checkbox, so clicks in the cell's padding or empty
				// space outside the box do not toggle it.
				if (grid != null && pt.X > -1 && pt.Y > -1 && pt.X < cb.ActualWidth && pt.Y < cb.ActualHeight)
				{
					// start editing
					var cr = new CellRange(bdr);
					if (grid.StartEditing(false, cr.Row, cr.Column))
					{
						// StartEditing replaces the display cell with an editor, so the checkbox
						// is looked up again in the active editor rather than reusing the one that
						// was clicked.
						bdr = grid.ActiveEditor as Border;
						cb = bdr.GetFirstChildOfType<CheckBox>();
						if (cb != null)
						{
							// A null (indeterminate) value counts as unchecked, so the first click
							// on it sets true.
							cb.IsChecked = !(cb.IsChecked ?? false);
						}
					}
				}
			}
		}
		#endregion

		#region ** editor creation

		/// <summary>
		/// Creates the element that goes inside a cell when the cell is being edited.
		/// </summary>
		/// <param name="grid"><see cref="C1FlexGrid"/> requesting the element.</param>
		/// <param name="bdr">The border that represents the cell.</param>
		/// <param name="range">A <see cref="CellRange"/> that identifies the cell.</param>
		public virtual void CreateCellContentEditor(C1FlexGrid grid, Border bdr, CellRange range)
		{
			// get the row, column and its properties, data
			var row = grid.Rows[range.Row];
			var col = grid.Columns[range.Column];

			// use editing templates if present
			var gr = row as GroupRow;
			if (row.DataItem != null && col.CellEditingTemplate != null)
			{
				bdr.Padding = C1.Util.Util.ThicknessEmpty;
				bdr.Child = col.CellEditingTemplate.LoadContent() as UIElement;
				return;
			}

			// use special editor foreground brush if available
			var fg = grid.EditorForeground;
			// Editor colour falls back from EditorForeground to CursorForeground to
			// SelectionForeground.
			if (fg == null)
			{
				fg = grid.CursorForeground;
			}
			if (fg == null)
			{
				fg = grid.SelectionForeground;
			}

			// get the cell binding
			Binding b = col.GetEditBinding(grid.Rows[range.Row]);

			// test if the grid has a child items property (used by tree mode)
			bool hasChildItems = grid.GetChildItemsPropertyInfo() != null;

			// create the content using the proper control
			var cb = (CheckBox)null;
			var dataType = col.DataType;
			if (gr == null || hasChildItems)
			{
				if (dataType == typeof(bool) || dataType == typeof(bool?))
				{
					cb = new CheckBox();
					cb.IsThreeState = dataType == typeof(bool?);
					cb.HorizontalAlignment = HorizontalAlignment.Center;
					cb.VerticalAlignment = VerticalAlignment.Center;
					if (fg != null) cb.Foreground = fg;
					bdr.Child = cb;
					if (b != null)
					{
						cb.SetBinding(ToggleButton.IsCheckedProperty, b);
					}
					else
					{
						cb.IsChecked = grid[range.Row, range.Column] as bool?;
					}
					cb.FocusVisualStyle = null;
				}
			}
			if (cb == null)
			{
				C1FlexComboBox tb = new C1FlexComboBox();
				tb.VerticalAlignment = VerticalAlignment.Center;
				if (fg != null)
				{
					tb.Foreground = fg;
				}
				bdr.Child = tb;
				// The editor padding shrinks by 2 on each side, which offsets the combo box's own
				// inner padding so that the text does not shift when editing starts.
				bdr.Padding = new Thickness(bdr.Padding.Left - 2, 0, bdr.Padding.Right - 2, 0);
				if (b != null)
				{
					tb.SetBinding(TextBox.TextProperty, b);
				}
				else
				{
					var data = grid[range.Row, range.Column];
					if (data != null)
					{
						tb.Text = data.ToString();
					}
				}
				var cv = col.ValueConverter as IEditValueConverter;
				if (cv != null)
				{
					tb.DropDownItems = cv.Values;
					// An exclusive value list allows only its listed items, so free typing is
					// turned off.
					tb.IsEditable = !cv.Exclusive;
				}
			}

			// apply styles
			ApplyCellStyles(grid, grid.Cells, range, bdr, true);
		}

		void ApplyCellStyles(C1FlexGrid grid, GridPanel panel, CellRange range, Border bdr, bool editing)
		{
			// get cell styles for row and column
			Row row = panel.Rows[range.Row];
			Column col = panel.Columns[range.Column];
			CellStyle rs = row.CellStyle;
			CellStyle cs = col.CellStyle;

			switch (panel.CellType)
			{
				case CellType.ColumnHeader:
					cs = col.HeaderCellStyle;
					break;
				case CellType.RowHeader:
				case CellType.BottomLeft:
					rs = row.HeaderCellStyle;
					break;
				case CellType.TopLeft:
					rs = row.HeaderCellStyle;
					cs = col.HeaderCellStyle;
					break;
				case CellType.Cell:
					// Group rows spanning several columns skip column styles, because one column's
					// style would otherwise colour the whole merged row.
					if (row is GroupRow && range.ColumnSpan > 1)
					{
						cs = null; // don't apply column styles to spanned group rows
					}
					break;
			}

			// apply them to the bdr
			if (rs != null)
			{
				// Row style is applied first and column style second, so column settings win where
				// both set the same property.
				var ss = grid.GetSelectedState(range);
				rs.Apply(bdr, ss);
			}
			if (cs != null)
			{
				var ss = grid.GetSelectedState(range);
				cs.Apply(bdr, ss);
			}
		}

		static FrameworkElement GetGlyphSort(ListSortDirection dir, Brush brush)
		{
			switch (dir)
			{
				case ListSortDirection.Ascending:
					return C1.Util.Util.CreatePolygon(brush, 0, 4, 8, 4, 4, 0);
				default:
					return C1.Util.Util.CreatePolygon(brush, 0, 0, 8, 0, 4, 4);
			}
		}
		FrameworkElement GetGlyphTree(GroupRow gr, bool collapsed, Brush brush)
		{
			bool topLeft = gr.Grid == null || gr.Grid.GroupRowPosition == GroupRowPosition.AboveData;
			var bdr = new Border();
			bdr.Background = _brTransparent;
			// The glyph's width equals one tree indent, so it fills the padding added by
			// GetCellPadding.
			bdr.Width = gr.Grid.TreeIndent;
			if (gr.HasChildren)
			{
				// create polygon
				var p = !collapsed
					? (!topLeft ? C1.Util.Util.CreatePolygon(brush, 0, 0, 6, 0, 6, 6) : C1.Util.Util.CreatePolygon(brush, 0, 6, 6, 6, 6, 0))
					: C1.Util.Util.CreatePolygon(brush, 0, 0, 0, 8, 5, 4);

				// make it respond to highlights
				bdr.Child = p;
				bdr.MouseEnter += (s, e) => { p.Fill = _brBlue; };
				bdr.MouseLeave += (s, e) => { p.Fill = brush; };

				// and clicks to expand/collapse
                bdr.MouseLeftButtonDown += (s, e) =>
                {
                    // Ctrl+click applies the action at this level across all groups: it expands to
                    // the next level if this row is collapsed, and collapses to this row's level
                    // otherwise.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        gr.Grid.CollapseGroupsToLevel(gr.IsCollapsed ? gr.Level + 1 : gr.Level);
                    }
                    else
                    {
                        gr.IsCollapsed = !gr.IsCollapsed;
                    }
                };
            }

			// done
			return bdr;
		}
		#endregion
	}
}
