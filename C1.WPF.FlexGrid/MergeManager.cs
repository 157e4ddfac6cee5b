#region ** imports

using System;

#endregion

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// Class that provides merging of cells for <see cref="C1FlexGrid"/> controls.
	/// </summary>
	/// <remarks>
	/// You activate merging by setting the <b>AllowMerging</b> properties in the
	/// <see cref="C1FlexGrid"/> and/or <see cref="C1.WPF.FlexGrid.Column"/> classes.
	/// </remarks>
	public class MergeManager : IMergeManager {
		#region ** members

		/// <summary>
		/// Determines the range of merged cells that contains a starting cell range.
		/// </summary>
		/// <param name="grid">Grid that owns the range.</param>
		/// <param name="cellType">Type of cell owning the range.</param>
		/// <param name="range">Initial range.</param>
		/// <returns>The result of merging the initial range with any merged cells.
		/// This can be larger than the input range.</returns>
		public CellRange GetMergedRange(C1FlexGrid grid, CellType cellType, CellRange range) {
			switch (cellType) {
				case CellType.Cell:
					if (!string.IsNullOrEmpty(grid.ChildItemsPath)) return range; // no merge with child items
					return GetMergedRange(grid, grid.Cells, range);
				case CellType.ColumnHeader:
					return GetMergedRange(grid, grid.ColumnHeaders, range);
				case CellType.RowHeader:
					return GetMergedRange(grid, grid.RowHeaders, range);
				case CellType.TopLeft:
					return GetMergedRange(grid, grid.TopLeftCells, range);
				default:
					return range;
			}
		}
		#endregion
		#region ** implementation

		/// <summary>
		/// Merging is limited to the view range, so the result can change while scrolling; it also
		/// never crosses the boundary between frozen and scrollable cells.
		/// </summary>
		CellRange GetMergedRange(C1FlexGrid grid, GridPanel panel, CellRange range) {
			int r = range.Row;
			int c = range.Column;

			// expand range as long as cells contain the same value
			// do not check cells outside the viewing range
			CellRange rngView = panel.ViewRange;

			// don't extend to cover scrollable/frozen ranges
			var rows = panel.Rows;
			var cols = panel.Columns;
			bool xFrozen = cols.IsFrozen(range.Column);
			// A frozen cell searches only within the frozen block, whatever the scroll position.
			if (xFrozen) {
				rngView.Column = 0;
				rngView.Column2 = cols.Frozen - 1;
			}
			bool rFrozen = rows.IsFrozen(range.Row);
			if (rFrozen) {
				rngView.Row = 0;
				rngView.Row2 = rows.Frozen - 1;
			}

			// extend merge range for group rows (all columns with null in the group row belong to the group)
			if (panel.Rows[r] is GroupRow) {
				// A group row spreads sideways over null cells and stops at aggregate columns or
				// at a frozen boundary, so the group caption gets room without hiding totals.
				for (; range.Column > 0; range.Column--) { // extend left
					if (panel[r, range.Column] != null) break;
					if (cols[range.Column - 1].GroupAggregate != Aggregate.None) break;
					if (cols.IsFrozen(range.Column - 1) != xFrozen) break;
				}
				for (; range.Column2 < panel.Columns.Count - 1; range.Column2++) { // extend right
					if (panel[r, range.Column2 + 1] != null) break;
					if (cols[range.Column2].GroupAggregate != Aggregate.None) break;
					if (cols[range.Column2 + 1].GroupAggregate != Aggregate.None) break;
					if (cols.IsFrozen(range.Column2 + 1) != xFrozen) break;
				}
				return range;
			}

			// extend merge range if column and cells allow
			if (panel.Columns[c].AllowMerging) {
				object v = panel[r, c];
				// Null and empty values never merge, so blank cells stay separate.
				if (v != null && !object.Equals(v, string.Empty)) {
					for (int i = (r - 1); i >= rngView.TopRow; i--) {
						if (rows.IsFrozen(i) != rFrozen) break;
						if (panel.Rows[i] is GroupRow) break;
						object o = panel[i, c];
						if (!object.Equals(v, o)) break;
						range.Row = i;
					}
					for (int i = (r + 1); i <= rngView.BottomRow; i++) {
						if (rows.IsFrozen(i) != rFrozen) break;
						if (panel.Rows[i] is GroupRow) break;
						object o = panel[i, c];
						if (!object.Equals(v, o)) break;
						range.Row2 = i;
					}
				}
			}

			// extend merge range if row and cells allow
			if (range.IsSingleCell && panel.Rows[r].AllowMerging) {
				object v = panel[range.Row, range.Column];
				if (v != null && !object.Equals(v, string.Empty)) {
					for (int i = (c - 1); i >= rngView.LeftColumn; i--) {
						if (cols.IsFrozen(i) != xFrozen) break;
						object o = panel[r, i];
						if (!object.Equals(v, o)) break;
						range.Column = i;
					}
					for (int i = (c + 1); i <= rngView.RightColumn; i++) {
						if (cols.IsFrozen(i) != xFrozen) break;
						object o = panel[r, i];
						if (!object.Equals(v, o)) break;
						range.Column2 = i;
					}
				}
			}

			return range;
		}
		#endregion
	}
}
