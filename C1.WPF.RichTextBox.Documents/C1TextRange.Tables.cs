/*
 * Adds table editing to a text range. Grid lays a table's cells on a row and column grid, counting
 * row and column spans, and Selected turns the range's two ends into a rectangle of that grid,
 * widened until no merged cell sticks out of it. The public edits call Selected inside an Edit
 * scope and change the table from that grid, which is not rebuilt as cells move; UnmergeCell is
 * the exception and builds a fresh grid for each cell. The column width, row height and border
 * members use the same rectangle; when the range is not in a table, the border members work on the
 * range's paragraphs, stacked in one column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.RichTextBox.Documents
{
    public partial class C1TextRange
    {
        #region grid

        // A table's cells laid on its grid: a cell spans ColumnSpan columns from its column and
        // RowSpan rows from its row, and takes the first free column of its row.
        private sealed class Grid
        {
            /// <summary>
            /// The table whose rows and cells were laid out; the grid is a snapshot and does not
            /// follow later changes to it.
            /// </summary>
            public readonly C1Table Table;
            /// <summary>
            /// Grid row of each cell's top left slot, keyed by cell; only cells present when the
            /// grid was built are in it.
            /// </summary>
            public readonly Dictionary<C1TableCell, int> Row = new Dictionary<C1TableCell, int>();
            /// <summary>
            /// Grid column of each cell's top left slot. InsertIndex and the selection filters read
            /// it, so they expect cells the grid has laid.
            /// </summary>
            public readonly Dictionary<C1TableCell, int> Column = new Dictionary<C1TableCell, int>();
            /// <summary>
            /// Every slot a cell covers, keyed by row and column packed into one long; a merged
            /// cell fills several entries.
            /// </summary>
            private readonly Dictionary<long, C1TableCell> _slots = new Dictionary<long, C1TableCell>();
            /// <summary>
            /// Width of the grid: the furthest column any row reaches, or the number of column
            /// definitions if that is larger.
            /// </summary>
            public int ColumnCount;

            public Grid(C1Table table)
            {
                Table = table;
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    int c = 0;
                    // Before each cell is placed, c skips slots already taken by cells from
                    // earlier rows that span down, so a cell lands in the first free column of its
                    // row.
                    foreach (var cell in table.Rows[r].Cells)
                    {
                        while (this[r, c] != null) c++;
                        Row[cell] = r;
                        Column[cell] = c;
                        // A span below 1 counts as 1 here and in every other span calculation in
                        // this file, so a cell always takes at least one slot.
                        for (int i = 0; i < Math.Max(1, cell.RowSpan); i++)
                        {
                            for (int j = 0; j < Math.Max(1, cell.ColumnSpan); j++) _slots[Key(r + i, c + j)] = cell;
                        }
                        // The next cell starts after this one's last column. For example, a cell
                        // at column 1 with ColumnSpan 3 moves c to 4.
                        c += Math.Max(1, cell.ColumnSpan);
                        ColumnCount = Math.Max(ColumnCount, c);
                    }
                }
                // Column definitions can make the grid wider than any row's cells.
                ColumnCount = Math.Max(ColumnCount, table.Columns.Count);
            }

            public int RowCount => Table.Rows.Count;

            /// <summary>
            /// Row in the high 32 bits and column in the low 32, so distinct pairs never share a
            /// key; for example (2, 3) packs to 2 shifted left 32, OR 3.
            /// </summary>
            private static long Key(int r, int c) => ((long)r << 32) | (uint)c;

            /// <summary>
            /// Null for a free slot, including any slot outside the laid cells.
            /// </summary>
            public C1TableCell this[int r, int c] => _slots.TryGetValue(Key(r, c), out var cell) ? cell : null;

            /// <summary>
            /// For example, a cell in row 1 with RowSpan 3 ends in row 3.
            /// </summary>
            public int LastRow(C1TableCell cell) => Row[cell] + Math.Max(1, cell.RowSpan) - 1;

            public int LastColumn(C1TableCell cell) => Column[cell] + Math.Max(1, cell.ColumnSpan) - 1;

            // The index in row r's cells where a cell starting at column c goes.
            public int InsertIndex(int r, int c) => Table.Rows[r].Cells.Count(x => Column[x] < c);

            /// <summary>
            /// The laid cells, listed from the Row dictionary's keys.
            /// </summary>
            public IEnumerable<C1TableCell> Cells => Row.Keys;
        }

        // The cells a range selects: the rectangle of grid cells from the cell at its start to the
        // cell at its end, widened to whole merged cells. Null unless both ends are in one table.
        private sealed class CellSelection
        {
            public Grid Grid;
            public int Row0, Column0, Row1, Column1;

            /// <summary>
            /// Cells whose rectangle overlaps the selection at all, sorted top to bottom, then left
            /// to right, so the first is the top left cell.
            /// </summary>
            public List<C1TableCell> Cells => Grid.Cells
                .Where(c => Grid.Row[c] <= Row1 && Grid.LastRow(c) >= Row0 && Grid.Column[c] <= Column1 && Grid.LastColumn(c) >= Column0)
                .OrderBy(c => Grid.Row[c]).ThenBy(c => Grid.Column[c]).ToList();

            /// <summary>
            /// True when the selection covers every row of the table.
            /// </summary>
            public bool AllRows => Row0 == 0 && Row1 == Grid.RowCount - 1;

            /// <summary>
            /// True when the selection covers every grid column, counting column definitions past
            /// the last cell.
            /// </summary>
            public bool AllColumns => Column0 == 0 && Column1 == Grid.ColumnCount - 1;
        }

        /// <summary>
        /// Returns null when the range has no pieces or its last paragraph is outside the first
        /// paragraph's table.
        /// </summary>
        private CellSelection Selected()
        {
            var pieces = Pieces(new TextMap(Document));
            if (pieces.Count == 0) return null;
            var first = pieces[0].Paragraph;
            var last = pieces[pieces.Count - 1].Paragraph;
            // The nearest table around the first paragraph; for a nested table this is the
            // innermost one.
            var table = TextMap.Ancestor<C1Table>(first);
            if (table == null || !TextMap.IsInside(last, table)) return null;
            var grid = new Grid(table);
            // Cells of the table itself hold both ends, even when an end sits in a table nested
            // inside a cell.
            var a = CellIn(first, table);
            var b = CellIn(last, table);
            var sel = new CellSelection
            {
                Grid = grid,
                Row0 = Math.Min(grid.Row[a], grid.Row[b]),
                Column0 = Math.Min(grid.Column[a], grid.Column[b]),
                Row1 = Math.Max(grid.LastRow(a), grid.LastRow(b)),
                Column1 = Math.Max(grid.LastColumn(a), grid.LastColumn(b))
            };
            // Taking in a merged cell can reach further merged cells, so the rectangle keeps
            // growing until one pass changes nothing. For example, rows 0 to 0 and columns 0 to 1
            // grow to rows 0 to 1 if a cell at (0, 1) has RowSpan 2, and the next pass looks again
            // over row 1.
            for (var grown = true; grown;)
            {
                grown = false;
                foreach (var c in sel.Cells)
                {
                    if (grid.Row[c] < sel.Row0) { sel.Row0 = grid.Row[c]; grown = true; }
                    if (grid.Column[c] < sel.Column0) { sel.Column0 = grid.Column[c]; grown = true; }
                    if (grid.LastRow(c) > sel.Row1) { sel.Row1 = grid.LastRow(c); grown = true; }
                    if (grid.LastColumn(c) > sel.Column1) { sel.Column1 = grid.LastColumn(c); grown = true; }
                }
            }
            return sel;
        }

        // The cell of the given table that holds an element.
        private static C1TableCell CellIn(C1TextElement e, C1Table table)
        {
            // Walks up from the element and stops at the first cell whose row belongs to this
            // table, which skips cells of nested tables.
            for (; e != null; e = e.Parent)
            {
                if (e is C1TableCell cell && cell.Parent?.Parent == table) return cell;
            }
            return null;
        }

        /// <summary>
        /// Makes a cell with one empty paragraph. Its local values are copied from like, and
        /// nothing is copied when like is null.
        /// </summary>
        private static C1TableCell NewCell(C1TableCell like)
        {
            var cell = new C1TableCell();
            cell.CopyStyleFrom(like);
            // Whatever the model spans, the new cell covers a single slot.
            cell.ColumnSpan = 1;
            cell.RowSpan = 1;
            var p = new C1Paragraph();
            p.Inlines.Add(new C1Run());
            cell.Blocks.Add(p);
            return cell;
        }

        /// <summary>
        /// Builds the smallest range that covers every given element's text span.
        /// </summary>
        private C1TextRange RangeOver(IEnumerable<C1TextElement> elements)
        {
            var map = new TextMap(Document);
            int s = int.MaxValue, e = -1;
            foreach (var element in elements)
            {
                map.GetSpan(element, out var a, out var b);
                s = Math.Min(s, a);
                e = Math.Max(e, b);
            }
            // With no elements, e stays -1 and the range itself comes back. For example, spans
            // [10, 14) and [20, 25) give start 10 and length 15.
            return e < 0 ? this : new C1TextRange(Document, s, e - s);
        }

        #endregion

        #region cells, tests and selection

        public bool CanDeleteCells() => Selected() != null;

        public bool CanInsertColumnsOrRows() => Selected() != null;

        /// <summary>
        /// A null selection makes the lifted comparison false.
        /// </summary>
        public bool CanMergeCells() => Selected()?.Cells.Count > 1;

        /// <summary>
        /// True only when the selection holds a cell with a column or row span above 1.
        /// </summary>
        public bool CanUnmergeCell() => Selected()?.Cells.Any(c => c.ColumnSpan > 1 || c.RowSpan > 1) == true;

        /// <summary>The range over the content of the cell at the range's start.</summary>
        public C1TextRange CellRange()
        {
            // The innermost cell around the range's first paragraph; outside any cell the range
            // itself is returned.
            var cell = TextMap.Ancestor<C1TableCell>(Paragraphs.FirstOrDefault());
            return cell == null ? this : cell.ContentRange;
        }

        /// <summary>The range that selects the whole columns of the selected cells.</summary>
        public C1TextRange ColumnRange()
        {
            var sel = Selected();
            if (sel == null) return this;
            // Every cell in the table that overlaps the selected columns, across all rows.
            return RangeOver(sel.Grid.Cells.Where(c => sel.Grid.Column[c] <= sel.Column1 && sel.Grid.LastColumn(c) >= sel.Column0));
        }

        /// <summary>The range that selects the whole rows of the selected cells.</summary>
        public C1TextRange RowRange()
        {
            var sel = Selected();
            if (sel == null) return this;
            return RangeOver(sel.Grid.Cells.Where(c => sel.Grid.Row[c] <= sel.Row1 && sel.Grid.LastRow(c) >= sel.Row0));
        }

        public C1TextRange TableRange()
        {
            var table = Table;
            return table == null ? this : table.ContentRange;
        }

        #endregion

        #region insert and delete

        /// <summary>Inserts as many rows as the selection spans above it.</summary>
        public void InsertRowsAbove()
        {
            using (Edit())
            {
                var sel = Selected();
                // The count equals the number of selected rows, so selecting two rows inserts two
                // new rows.
                if (sel != null) InsertRows(sel, sel.Row0, sel.Row1 - sel.Row0 + 1, true);
            }
        }

        /// <summary>Inserts as many rows as the selection spans below it.</summary>
        public void InsertRowsBelow()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel != null) InsertRows(sel, sel.Row1, sel.Row1 - sel.Row0 + 1, false);
            }
        }

        // Inserts rows next to a reference row; a merged cell that crosses the new rows grows instead.
        private static void InsertRows(CellSelection sel, int reference, int count, bool above)
        {
            // Positions come from the grid built before any row is added. A merged cell therefore
            // passes the same test on each pass and grows by one for each new row.
            var grid = sel.Grid;
            var rows = grid.Table.Rows;
            // Every new row goes in at the same index, so later rows push earlier ones down; the
            // rows are alike, so their order does not matter.
            var at = above ? reference : reference + 1;
            for (int n = 0; n < count; n++)
            {
                var row = new C1TableRow();
                row.CopyStyleFrom(rows[reference]);
                // Walks the reference row slot by slot, jumping over each cell's width, so every
                // grid column gets a new cell or is covered by a cell that grows.
                for (int c = 0; c < grid.ColumnCount;)
                {
                    var cell = grid[reference, c];
                    // A free slot in the reference row gets a plain single cell.
                    if (cell == null)
                    {
                        row.Cells.Add(NewCell(null));
                        c++;
                        continue;
                    }
                    // Above, a cell that began in an earlier row crosses the new row; below, one
                    // that reaches past the reference row does. Such a cell grows by one row
                    // instead of getting a copy.
                    if (above ? grid.Row[cell] < reference : grid.LastRow(cell) > reference)
                    {
                        cell.RowSpan = Math.Max(1, cell.RowSpan) + 1;
                    }
                    else
                    {
                        for (int i = 0; i < Math.Max(1, cell.ColumnSpan); i++) row.Cells.Add(NewCell(cell));
                    }
                    // c jumps past the cell's width, so a merged cell is handled once per row.
                    c = grid.LastColumn(cell) + 1;
                }
                rows.Insert(at, row);
            }
        }

        /// <summary>Inserts as many columns as the selection spans left of it.</summary>
        public void InsertColumnsLeft()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel != null) InsertColumns(sel, sel.Column0, sel.Column1 - sel.Column0 + 1, true);
            }
        }

        /// <summary>Inserts as many columns as the selection spans right of it.</summary>
        public void InsertColumnsRight()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel != null) InsertColumns(sel, sel.Column1, sel.Column1 - sel.Column0 + 1, false);
            }
        }

        // Inserts columns next to a reference column; a merged cell that crosses them grows instead.
        private static void InsertColumns(CellSelection sel, int reference, int count, bool left)
        {
            var grid = sel.Grid;
            var table = grid.Table;
            // at is the grid column the new cells start at: the reference column when inserting
            // left, the next one when inserting right.
            var at = left ? reference : reference + 1;
            for (int r = 0; r < grid.RowCount; r++)
            {
                var cell = grid[r, reference];
                // A cell in the reference column that crosses the boundary grows wider. Rows below
                // its first row are covered by it and get nothing.
                if (cell != null && (left ? grid.Column[cell] < reference : grid.LastColumn(cell) > reference))
                {
                    // The span grows only at the cell's own first row, so a cell spanning several
                    // rows is widened once.
                    if (grid.Row[cell] == r) cell.ColumnSpan = Math.Max(1, cell.ColumnSpan) + count;
                    continue;
                }
                // Counts the row's cells that start left of at. For example, with cells at columns
                // 0, 1 and 3 and at = 2, the new cells go in at index 2.
                var index = grid.InsertIndex(r, at);
                for (int i = 0; i < count; i++) table.Rows[r].Cells.Insert(index, NewCell(cell != null && grid.Row[cell] == r ? cell : null));
            }
            // Column definitions are added only when the table already defines columns up to the
            // insertion point; with fewer definitions none are added.
            if (table.Columns.Count >= at)
            {
                for (int i = 0; i < count; i++)
                {
                    var column = new C1TableColumn();
                    // ElementAtOrDefault gives null past the end, and copying from null copies
                    // nothing.
                    column.CopyStyleFrom(table.Columns.ElementAtOrDefault(reference));
                    table.Columns.Insert(at, column);
                }
            }
        }

        /// <summary>
        /// Deletes the selected cells: whole rows or columns when the selection spans the table's
        /// width or height, else the cells themselves, the cells after them moving left.
        /// </summary>
        public void DeleteCells()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel == null) return;
                // A selection as wide as the table removes whole rows, and one as tall removes
                // whole columns. When it is both, DeleteRows removes the table.
                if (sel.AllColumns) DeleteRows(sel);
                else if (sel.AllRows) DeleteColumns(sel);
                else foreach (var cell in sel.Cells) cell.Remove();
            }
        }

        public void DeleteColumns()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel != null) DeleteColumns(sel);
            }
        }

        /// <summary>
        /// Removes the selected grid columns: cells entirely inside them go, and merged cells that
        /// reach past them shrink.
        /// </summary>
        private void DeleteColumns(CellSelection sel)
        {
            if (sel.AllColumns)
            {
                DeleteTable(sel.Grid.Table);
                return;
            }
            var grid = sel.Grid;
            // Works on a copied list of the grid's cells while cells are being removed from rows.
            foreach (var cell in grid.Cells.ToList())
            {
                // from and to are the part of the cell's columns that lies inside the deleted
                // columns. For example, a cell over columns 1 to 3 with columns 2 to 4 deleted
                // gives 2 and 3, and its span drops from 3 to 1.
                int from = Math.Max(grid.Column[cell], sel.Column0), to = Math.Min(grid.LastColumn(cell), sel.Column1);
                if (from > to) continue;
                // A cell wholly inside the deleted columns is removed; otherwise only its width
                // shrinks.
                if (from == grid.Column[cell] && to == grid.LastColumn(cell)) cell.Remove();
                else cell.ColumnSpan = Math.Max(1, cell.ColumnSpan) - (to - from + 1);
            }
            var columns = grid.Table.Columns;
            // Column definitions are removed from the right end back to the left, so indices still
            // to be removed stay valid. Definitions past the last one that exists are skipped.
            for (int c = Math.Min(sel.Column1, columns.Count - 1); c >= sel.Column0; c--) columns.RemoveAt(c);
        }

        public void DeleteRows()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel != null) DeleteRows(sel);
            }
        }

        private void DeleteRows(CellSelection sel)
        {
            if (sel.AllRows)
            {
                DeleteTable(sel.Grid.Table);
                return;
            }
            var grid = sel.Grid;
            var rows = grid.Table.Rows;
            // Read before any row is removed, since Row0 is removed this many times at the end.
            int removed = sel.Row1 - sel.Row0 + 1;
            foreach (var cell in grid.Cells.ToList())
            {
                // from and to are the part of the cell's rows that lies inside the deleted rows.
                int from = Math.Max(grid.Row[cell], sel.Row0), to = Math.Min(grid.LastRow(cell), sel.Row1);
                if (from > to) continue;
                // A cell wholly inside the deleted rows goes away with its row.
                if (from == grid.Row[cell] && to == grid.LastRow(cell)) continue;
                // For example, a cell over rows 2 to 4 with rows 1 to 2 deleted loses one row, so
                // its RowSpan becomes 2.
                cell.RowSpan = Math.Max(1, cell.RowSpan) - (to - from + 1);
                // A cell that starts in a deleted row and reaches below moves to the first row kept.
                if (grid.Row[cell] >= sel.Row0)
                {
                    // A cell that reaches below the deleted rows is moved to row Row1 + 1, placed
                    // after that row's cells that start left of it. Inserting it into that row
                    // takes it out of its old row.
                    var index = grid.InsertIndex(sel.Row1 + 1, grid.Column[cell]);
                    rows[sel.Row1 + 1].Cells.Insert(index, cell);
                }
            }
            // Each removal moves the next row up to index Row0, so removing at the same index
            // deletes the whole block.
            for (int i = 0; i < removed; i++) rows.RemoveAt(sel.Row0);
        }

        public void DeleteTable()
        {
            using (Edit())
            {
                var table = Table;
                if (table != null) DeleteTable(table);
            }
        }

        // Removes a table; a parent left empty gets an empty paragraph.
        private void DeleteTable(C1Table table)
        {
            // The table's start offset is read before the table leaves the document.
            var map = new TextMap(Document);
            map.GetSpan(table, out var start, out _);
            var parent = table.Parent;
            RemoveBlock(table);
            // Lists are not given a paragraph. When the table had no parent, the null comparison
            // is false.
            if (parent?.Children.Count == 0 && !(parent is C1List))
            {
                var p = new C1Paragraph();
                p.Inlines.Add(new C1Run());
                parent.Children.Add(p);
            }
            // Collapses the range to the offset just before where the table began, clamped at 0.
            // For example, a table starting at 37 leaves the range at 36.
            _start = _end = Math.Max(0, start - 1);
        }

        /// <summary>Inserts a table of empty cells at the range's start and returns it.</summary>
        public C1Table InsertTable(int rows, int columns)
        {
            using (Edit())
            {
                var map = new TextMap(Document);
                var line = LineAt(Document, ref map, _start);
                var p = line.Paragraph;
                // The position as an offset inside the paragraph, capped at the end of its line.
                int k = Math.Min(_start, line.End) - line.Start;
                var table = new C1Table();
                // With zero or negative counts, the loops add no columns or rows.
                for (int c = 0; c < columns; c++) table.Columns.Add(new C1TableColumn());
                for (int r = 0; r < rows; r++)
                {
                    var row = new C1TableRow();
                    for (int c = 0; c < columns; c++) row.Cells.Add(NewCell(null));
                    table.Rows.Add(row);
                }
                // The table goes before the paragraph when the position is at its start, else after
                // the paragraph's first part.
                var before = k == 0 ? p : SplitParagraph(p, k);
                // The table is inserted just before that paragraph, in the same block collection.
                var blocks = before.Parent.Children;
                blocks.Insert(blocks.IndexOf(before), table);
                return table;
            }
        }

        #endregion

        #region merge

        /// <summary>Merges the selected cells into the top left one and returns it, or null when fewer than two are selected.</summary>
        public C1TableCell MergeCells()
        {
            using (Edit())
            {
                var sel = Selected();
                var cells = sel?.Cells;
                if (cells == null || cells.Count < 2) return null;
                // The first cell in sorted order is the top left one and keeps its own content.
                var target = cells[0];
                foreach (var cell in cells.Skip(1))
                {
                    // The cell is taken out of its row first. Its TakenFrom then still links the
                    // block moves below to this document's history (see OnChanged).
                    cell.Remove();
                    // A cell that holds only an empty paragraph adds nothing.
                    if (cell.Blocks.Count == 1 && cell.Blocks[0] is C1Paragraph p && TextMap.LengthOf(p.Inlines) == 0) continue;
                    // Blocks move one at a time, in order, to the end of the target.
                    while (cell.Blocks.Count > 0)
                    {
                        var block = cell.Blocks[0];
                        cell.Blocks.RemoveAt(0);
                        target.Blocks.Add(block);
                    }
                }
                // The selection was widened to whole merged cells, so these spans cover its
                // rectangle exactly. For example, 2 rows by 3 columns give ColumnSpan 3 and
                // RowSpan 2.
                target.ColumnSpan = sel.Column1 - sel.Column0 + 1;
                target.RowSpan = sel.Row1 - sel.Row0 + 1;
                return target;
            }
        }

        /// <summary>Splits each selected merged cell back into single cells.</summary>
        public void UnmergeCell()
        {
            using (Edit())
            {
                var sel = Selected();
                if (sel == null) return;
                var table = sel.Grid.Table;
                // Works on a copied list, because each pass inserts cells into the table.
                foreach (var cell in sel.Cells.Where(c => c.ColumnSpan > 1 || c.RowSpan > 1).ToList())
                {
                    // A fresh grid for each cell, so positions and InsertIndex count the cells
                    // added by earlier passes.
                    var grid = new Grid(table);
                    int row = grid.Row[cell], column = grid.Column[cell];
                    int rowSpan = Math.Max(1, cell.RowSpan), columnSpan = Math.Max(1, cell.ColumnSpan);
                    cell.RowSpan = 1;
                    cell.ColumnSpan = 1;
                    // Stops at the table's last row if the span reaches past it.
                    for (int r = row; r < row + rowSpan && r < grid.RowCount; r++)
                    {
                        var cells = grid.Table.Rows[r].Cells;
                        // In the cell's own row, the new cells follow it. In the other rows they
                        // go where the column starts. For example, a 2 by 2 cell at (0, 1) gets
                        // one new cell after it in row 0 and two in row 1.
                        int index = r == row ? cells.IndexOf(cell) + 1 : grid.InsertIndex(r, column);
                        for (int i = r == row ? 1 : 0; i < columnSpan; i++) cells.Insert(index++, NewCell(cell));
                    }
                }
            }
        }

        #endregion

        #region sizes, alignment and borders

        /// <summary>The width the selected columns share, or null.</summary>
        public C1Length? TableColumnWidth
        {
            get
            {
                var sel = Selected();
                if (sel == null) return null;
                // A column without a definition counts as a default C1Length.
                var widths = Enumerable.Range(sel.Column0, sel.Column1 - sel.Column0 + 1)
                    .Select(c => c < sel.Grid.Table.Columns.Count ? sel.Grid.Table.Columns[c].Width : new C1Length()).Distinct().ToList();
                return widths.Count == 1 ? widths[0] : (C1Length?)null;
            }
            set
            {
                var sel = Selected();
                // Setting null does nothing.
                if (sel == null || value == null) return;
                var columns = sel.Grid.Table.Columns;
                while (columns.Count <= sel.Column1) columns.Add(new C1TableColumn());
                // Before this, definitions were added until the last selected column has one.
                for (int c = sel.Column0; c <= sel.Column1; c++) columns[c].Width = value.Value;
            }
        }

        /// <summary>The height the selected rows share, or null.</summary>
        public C1Length? TableRowHeight
        {
            get
            {
                var sel = Selected();
                if (sel == null) return null;
                // Null unless all selected rows have an equal height.
                var heights = sel.Grid.Table.Rows.Skip(sel.Row0).Take(sel.Row1 - sel.Row0 + 1).Select(r => r.Height).Distinct().ToList();
                return heights.Count == 1 ? heights[0] : (C1Length?)null;
            }
            set
            {
                var sel = Selected();
                if (sel == null || value == null) return;
                // Setting null does nothing.
                for (int r = sel.Row0; r <= sel.Row1; r++) sel.Grid.Table.Rows[r].Height = value.Value;
            }
        }

        /// <summary>The vertical alignment the selected cells share, or null.</summary>
        public C1VerticalAlignment? VerticalAlignment
        {
            get
            {
                // No cells give an empty list, and so null.
                var values = Cells.Select(c => c.VerticalAlignment).Distinct().ToList();
                return values.Count == 1 ? values[0] : (C1VerticalAlignment?)null;
            }
            set
            {
                foreach (var cell in Cells.ToList())
                {
                    // Null removes the local value, so the effective value comes from the parent
                    // (when the property inherits) or the default.
                    if (value == null) cell.Style.Set(C1TableCell.VerticalAlignmentProperty, false, null);
                    else cell.VerticalAlignment = value.Value;
                }
            }
        }

        // The boxes whose borders a range sets: the selected cells on their grid, or else the
        // range's paragraphs, one a row.
        private List<KeyValuePair<C1Block, Int32Rect>> BorderBoxes(out Int32Rect bounds)
        {
            var sel = Selected();
            var boxes = new List<KeyValuePair<C1Block, Int32Rect>>();
            // Each box is X = column, Y = row, Width = column span, Height = row span; bounds is
            // the selection rectangle.
            if (sel != null)
            {
                foreach (var cell in sel.Cells)
                {
                    boxes.Add(new KeyValuePair<C1Block, Int32Rect>(cell, new Int32Rect(sel.Grid.Column[cell], sel.Grid.Row[cell],
                        Math.Max(1, cell.ColumnSpan), Math.Max(1, cell.RowSpan))));
                }
                bounds = new Int32Rect(sel.Column0, sel.Row0, sel.Column1 - sel.Column0 + 1, sel.Row1 - sel.Row0 + 1);
                return boxes;
            }
            // Outside a table, paragraph i is box (0, i, 1, 1), so the paragraphs form a single
            // column.
            var paragraphs = Paragraphs.ToList();
            for (int i = 0; i < paragraphs.Count; i++) boxes.Add(new KeyValuePair<C1Block, Int32Rect>(paragraphs[i], new Int32Rect(0, i, 1, 1)));
            bounds = new Int32Rect(0, 0, 1, paragraphs.Count);
            return boxes;
        }

        /// <summary>
        /// Sets the given borders of the selected cells (or paragraphs); thickness 0 removes them.
        /// An inside line is drawn on the right or bottom side of the cell before it.
        /// </summary>
        public void SetBorders(C1BorderFlags flags, Brush brush, double thickness)
        {
            using (Edit())
            {
                foreach (var box in BorderBoxes(out var bounds))
                {
                    // A box on an edge of the bounds takes that edge's flag; an inner side takes
                    // Vertical or Horizontal.
                    var r = box.Value;
                    bool left = r.X == bounds.X, top = r.Y == bounds.Y;
                    bool right = r.X + r.Width == bounds.X + bounds.Width, bottom = r.Y + r.Height == bounds.Y + bounds.Height;
                    // Thickness is a struct, so the copy is changed here and assigned back
                    // afterwards.
                    var t = box.Key.BorderThickness;
                    // An inner left side is set only when clearing (thickness 0), so the line
                    // stays on the right side of the box to its left. For example, with two boxes
                    // side by side and only Vertical, the left box gets Right = 1 and the right
                    // box is unchanged.
                    if (Has(flags, left ? C1BorderFlags.Left : C1BorderFlags.Vertical))
                    {
                        if (left || thickness == 0) t.Left = thickness;
                    }
                    if (Has(flags, top ? C1BorderFlags.Top : C1BorderFlags.Horizontal))
                    {
                        if (top || thickness == 0) t.Top = thickness;
                    }
                    // Right and bottom sides are always written when their flag matches; they
                    // carry the inside lines.
                    if (Has(flags, right ? C1BorderFlags.Right : C1BorderFlags.Vertical)) t.Right = thickness;
                    if (Has(flags, bottom ? C1BorderFlags.Bottom : C1BorderFlags.Horizontal)) t.Bottom = thickness;
                    box.Key.BorderThickness = t;
                    // Removing borders leaves the brush as it was, and a null brush keeps the
                    // current one.
                    if (thickness > 0 && brush != null) box.Key.BorderBrush = brush;
                }
            }
        }

        /// <summary>The borders every selected cell (or paragraph) shows on the given sides.</summary>
        public C1BorderFlags GetVisibleBorders()
        {
            var boxes = BorderBoxes(out var bounds);
            // No boxes report no borders.
            if (boxes.Count == 0) return C1BorderFlags.None;
            // Each flag starts true and is cleared by any box on that side without a line.
            bool l = true, t = true, r = true, b = true, h = true, v = true;
            bool anyH = false, anyV = false;
            foreach (var box in boxes)
            {
                var rect = box.Value;
                var th = box.Key.BorderThickness;
                // Only boxes touching an edge of the bounds count toward that edge's flag.
                if (rect.X == bounds.X) l &= th.Left > 0;
                if (rect.Y == bounds.Y) t &= th.Top > 0;
                if (rect.X + rect.Width == bounds.X + bounds.Width) r &= th.Right > 0;
                else
                {
                    anyV = true;
                    // An inner line is shown when this box has a right side or a box just right of
                    // it, overlapping it vertically, has a left side; anyV records that an inner
                    // line exists.
                    v &= th.Right > 0 || boxes.Any(x => x.Value.X == rect.X + rect.Width && x.Value.Y < rect.Y + rect.Height && x.Value.Y + x.Value.Height > rect.Y && x.Key.BorderThickness.Left > 0);
                }
                if (rect.Y + rect.Height == bounds.Y + bounds.Height) b &= th.Bottom > 0;
                else
                {
                    anyH = true;
                    // Same test for the horizontal line: this box's bottom side or the top side of
                    // a box just below it.
                    h &= th.Bottom > 0 || boxes.Any(x => x.Value.Y == rect.Y + rect.Height && x.Value.X < rect.X + rect.Width && x.Value.X + x.Value.Width > rect.X && x.Key.BorderThickness.Top > 0);
                }
            }
            var flags = C1BorderFlags.None;
            if (l) flags |= C1BorderFlags.Left;
            if (t) flags |= C1BorderFlags.Top;
            if (r) flags |= C1BorderFlags.Right;
            if (b) flags |= C1BorderFlags.Bottom;
            // Inner flags are reported only when there are inner lines; a single cell with all
            // four sides yields only Left, Top, Right and Bottom.
            if (h && anyH) flags |= C1BorderFlags.Horizontal;
            if (v && anyV) flags |= C1BorderFlags.Vertical;
            return flags;
        }

        /// <summary>
        /// True only when every bit of flag is set in flags.
        /// </summary>
        private static bool Has(C1BorderFlags flags, C1BorderFlags flag) => (flags & flag) == flag;

        #endregion
    }
}
