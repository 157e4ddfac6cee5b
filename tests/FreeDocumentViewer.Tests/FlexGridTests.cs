/*
 * Tests the value semantics of CellRange: corner order, validity, containment, intersection, cell
 * enumeration and equality. The ranges are built from a cursor cell and, optionally, an anchor
 * cell.
 */
using System.Collections.Generic;
using System.Linq;
using C1.WPF.FlexGrid;
using Xunit;

namespace FreeDocumentViewer.Tests
{
    // CellRange is the only FlexGrid path that touches no WPF type.
    public class FlexGridTests
    {
        [Fact]
        public void ReversedRangeHasNormalizedBoundsAndSpans()
        {
            // The first pair is the cursor, which Row and Column keep. The bounds are sorted, so
            // the spans are 5 − 2 + 1 = 4 rows and 4 − 1 + 1 = 4 columns.
            var rng = new CellRange(5, 4, 2, 1); // cursor bottom-right, anchor top-left
            Assert.Equal((2, 5, 1, 4), (rng.TopRow, rng.BottomRow, rng.LeftColumn, rng.RightColumn));
            Assert.Equal((4, 4), (rng.RowSpan, rng.ColumnSpan));
            Assert.Equal((5, 4), (rng.Row, rng.Column));
        }

        [Fact]
        public void EmptyAndHeaderQueriesAreInvalid()
        {
            Assert.False(CellRange.Empty.IsValid);
            // A negative row or a negative column makes a range invalid, while 0, 0 is a valid
            // cell.
            Assert.False(new CellRange(-1, 3).IsValid);
            Assert.False(new CellRange(3, -1).IsValid);
            Assert.True(new CellRange(0, 0).IsValid);
        }

        [Fact]
        public void ContainsCellsRowsColumnsAndWholeRanges()
        {
            // This range covers rows 1 to 4 and columns 1 to 3. The second inner range reaches row
            // 5, so it is not contained.
            var rng = new CellRange(4, 3, 1, 1);
            Assert.True(rng.Contains(1, 3));
            Assert.False(rng.Contains(0, 2));
            Assert.True(rng.ContainsRow(4) && !rng.ContainsRow(5));
            Assert.True(rng.ContainsColumn(1) && !rng.ContainsColumn(0));
            Assert.True(rng.Contains(new CellRange(2, 2, 3, 3)));
            Assert.False(rng.Contains(new CellRange(2, 2, 5, 3)));
        }

        [Fact]
        public void IntersectionIsTheOverlapOrEmpty()
        {
            var a = new CellRange(0, 0, 5, 5);
            var b = new CellRange(8, 7, 3, 4);
            Assert.True(a.Intersects(b));
            // Rows 0 to 5 meet rows 3 to 8 in rows 3 to 5, and columns 0 to 5 meet columns 4 to 7
            // in columns 4 and 5.
            Assert.Equal(new CellRange(3, 4, 5, 5), a.Intersection(b));
            // disjoint ranges give Empty, not a reversed range that would cover the gap
            var far = new CellRange(10, 0, 20, 5);
            Assert.False(a.Intersects(far));
            Assert.Equal(CellRange.Empty, a.Intersection(far));
        }

        [Fact]
        public void CellsEnumerateRowByRowAndSetRangeCollapses()
        {
            var rng = new CellRange(1, 2, 0, 1);
            // Cells covers rows 0 to 1 and columns 1 to 2, row by row. SetRange then puts both
            // corners on one cell.
            Assert.Equal(new[] { new CellRange(0, 1), new CellRange(0, 2), new CellRange(1, 1), new CellRange(1, 2) }, rng.Cells.ToArray());
            rng.SetRange(7, 8);
            Assert.True(rng.IsSingleCell);
            Assert.Equal(new CellRange(7, 8), rng);
        }

        [Fact]
        public void EqualRangesAreOneKeyAndCursorOrientationCounts()
        {
            var set = new HashSet<CellRange> { new CellRange(1, 2, 3, 4), new CellRange(1, 2, 3, 4) };
            Assert.Single(set);
            Assert.True(new CellRange(1, 2, 3, 4) == new CellRange(1, 2, 3, 4));
            // Equality compares cursor and anchor, not just the bounds, so the swapped range is a
            // different key.
            Assert.True(new CellRange(3, 4, 1, 2) != new CellRange(1, 2, 3, 4));
            Assert.DoesNotContain(new CellRange(3, 4, 1, 2), set);
        }
    }
}
