/*
 * Exercises the rich text document model without a control. Each test builds documents from
 * paragraphs, runs, lists and tables, edits them through text offsets, pointers and ranges, and
 * then checks the resulting Text, block structure and formatting. An offset counts characters of
 * Text, where every paragraph or cell break is one newline. The history tests wrap edits in
 * DocumentHistory and DocumentHistoryGroup and check which edits become undo steps. Every test
 * builds its own document, so the tests share no state.
 */
using System;
using System.Linq;
using C1.WPF.RichTextBox.Documents;
using Xunit;

namespace FreeDocumentViewer.Tests
{
    public class DocumentModelTests
    {
        /// <summary>
        /// Adds one run per string, so Para() yields an empty paragraph and Para("ab", "c") one
        /// paragraph whose text is split across two runs.
        /// </summary>
        private static C1Paragraph Para(params string[] runs)
        {
            var p = new C1Paragraph();
            foreach (var text in runs) p.Inlines.Add(new C1Run { Text = text });
            return p;
        }

        private static C1Document Doc(params C1Block[] blocks)
        {
            var doc = new C1Document();
            foreach (var b in blocks) doc.Blocks.Add(b);
            return doc;
        }

        /// <summary>
        /// Lists only C1Run inlines, so a hyperlink among the inlines is skipped rather than
        /// flattened.
        /// </summary>
        private static string[] RunTexts(C1Paragraph p) => p.Inlines.OfType<C1Run>().Select(r => r.Text).ToArray();

        [Fact]
        public void LengthDefaultsToAutoAndPixelsAreAbsolute()
        {
            Assert.False(new C1Length().IsAbsolute);
            Assert.Equal(C1LengthUnitType.Auto, new C1Length().UnitType);
            var px = new C1Length(12);
            Assert.True(px.IsAbsolute);
            Assert.Equal(12, px.Value);
        }

        [Fact]
        public void TextJoinsParagraphsWithNewlinesAndOffsetsIndexIt()
        {
            var list = new C1List();
            var item = new C1ListItem();
            item.Blocks.Add(Para("li"));
            list.ListItems.Add(item);
            var doc = Doc(Para("ab", "c"), list, Para());
            // Blocks are joined by one newline each, and a list item counts as a line of its own.
            // The trailing empty paragraph therefore leaves Text ending in a newline: abc, li and
            // an empty line give abc\nli\n, of length 7.
            Assert.Equal("abc\nli\n", doc.Text);
            Assert.Equal(doc.Text.Length, doc.ContentEnd.TextOffset);
            // From offset 2 the three characters are c, the paragraph break at 3 and l at 4, so a
            // break counts as exactly one character.
            Assert.Equal("c\nl", new C1TextRange(doc, 2, 3).Text);
        }

        [Fact]
        public void FromTextMakesOneParagraphPerLine()
        {
            // CRLF, a lone CR and a lone LF each end a line, and Text joins the four paragraphs
            // with LF.
            var doc = C1Document.FromText("one\r\ntwo\rthree\nfour");
            Assert.Equal(4, doc.Blocks.Count);
            Assert.Equal("one\ntwo\nthree\nfour", doc.Text);
        }

        [Fact]
        public void SettingTextReplacesTheRangeAndSplitsParagraphs()
        {
            var doc = Doc(Para("hello world"));
            var range = new C1TextRange(doc, 5, 6);
            // The range is the space at offset 5. The newline in the replacement splits the
            // paragraph in two, and afterwards the range covers the whole inserted text.
            range.Text = ", big\nnew";
            Assert.Equal("hello, big\nnew", doc.Text);
            Assert.Equal(2, doc.Blocks.Count);
            Assert.Equal(", big\nnew", range.Text);
        }

        [Fact]
        public void DeleteAcrossParagraphsMergesThem()
        {
            var doc = Doc(Para("abc"), Para("def"), Para("ghi"));
            // The 8 characters from offset 1 are bc, a break, def, a break and g. That leaves a
            // from the first paragraph and hi from the last, and the two merge into one paragraph.
            new C1TextRange(doc, 1, 8).Delete();
            Assert.Equal("ahi", doc.Text);
            Assert.Single(doc.Blocks);

            var title = Para("title");
            title.TextAlignment = C1TextAlignment.Center;
            doc = Doc(title, Para("body"));
            new C1TextRange(doc, 0, 6).Delete(); // a whole line with its break; the next keeps its format
            Assert.Equal("body", doc.Text);
            // The paragraph that remains is body's own, so it keeps the default Left alignment
            // instead of taking the deleted title's Center.
            Assert.Equal(C1TextAlignment.Left, ((C1Block)Assert.Single(doc.Blocks)).TextAlignment);
        }

        [Fact]
        public void InsertInlineSplitsTheRunAtThePointer()
        {
            var doc = Doc(Para("abcd"));
            var run = new C1Run { Text = "X" };
            // Inserting at offset 2 splits the single run abcd into ab and cd and puts the new run
            // between them, which is where its ContentRange starts.
            new C1TextPointer(doc, 2).InsertInline(run);
            Assert.Equal(new[] { "ab", "X", "cd" }, RunTexts((C1Paragraph)doc.Blocks[0]));
            var range = run.ContentRange;
            Assert.Equal(2, range.Start.TextOffset);
            Assert.Equal("X", range.Text);
        }

        [Fact]
        public void TrimRunsSplitsAtTheEndsAndRunsAreThoseInside()
        {
            var doc = Doc(Para("abcdef"));
            var range = new C1TextRange(doc, 1, 3);
            // Start 1 and length 3 put the split points at offsets 1 and 4. Runs then lists only
            // the run between them.
            range.TrimRuns();
            Assert.Equal(new[] { "a", "bcd", "ef" }, RunTexts((C1Paragraph)doc.Blocks[0]));
            Assert.Equal(new[] { "bcd" }, range.Runs.Select(r => r.Text));
        }

        [Fact]
        public void FontSizeIsInheritedSetOnTheRangeAndNullWhenMixed()
        {
            var doc = Doc(Para("abcdef"));
            doc.FontSize = 20;
            var run = (C1Run)((C1Paragraph)doc.Blocks[0]).Inlines[0];
            Assert.Equal(20, run.FontSize);
            // Setting the size on offsets 0 to 2 splits the run, so only ab gets 30 and cdef keeps
            // inheriting 20 from the document.
            new C1TextRange(doc, 0, 2).FontSize = 30;
            Assert.Equal(30, new C1TextRange(doc, 0, 2).FontSize);
            // This range mixes b at 30 with cd at 20, so the range reports null.
            Assert.Null(new C1TextRange(doc, 1, 3).FontSize);
            Assert.Equal(20, new C1TextRange(doc, 2, 4).FontSize);
        }

        [Fact]
        public void CopiedStyleKeysAndClearKeepOnlyLocalValues()
        {
            var doc = Doc(Para("a"));
            doc.FontSize = 20;
            var run = (C1Run)((C1Paragraph)doc.Blocks[0]).Inlines[0];
            run.FontSize = 10;
            Assert.Equal(new[] { C1TextElement.FontSizeProperty }, run.Style.Keys.ToArray());
            run.Style.Clear();
            // Style.Keys held only the size set locally on the run. Once that local value is
            // cleared, the run inherits the document's 20 again.
            Assert.Equal(20, run.FontSize);
        }

        [Fact]
        public void CaseChangesFollowWordsAcrossRuns()
        {
            var doc = Doc(Para("hELLo wo", "rLD"));
            // World is split into wo and rLD across two runs, yet it is capitalized as one word.
            new C1TextRange(doc, 0, 11).CapitalizeWords();
            Assert.Equal("Hello World", doc.Text);
            new C1TextRange(doc, 0, 5).ToggleCase();
            Assert.Equal("hELLO World", doc.Text);
            new C1TextRange(doc, 6, 5).ToUppercase();
            Assert.Equal("hELLO WORLD", doc.Text);
        }

        [Fact]
        public void MakeHyperlinkWrapsTheRangeAndRemoveUnwrapsIt()
        {
            var doc = Doc(Para("see here now"));
            var uri = new Uri("http://example.com/");
            new C1TextRange(doc, 4, 4).MakeHyperlink(uri);
            var p = (C1Paragraph)doc.Blocks[0];
            var link = Assert.IsType<C1Hyperlink>(p.Inlines[1]);
            Assert.Equal(uri, link.NavigateUri);
            Assert.Equal("here", ((C1Run)link.Inlines[0]).Text);
            // A zero-length range at offset 5, inside the link, is enough to remove the link. Its
            // text stays in the paragraph.
            new C1TextRange(doc, 5, 0).RemoveHyperlinks();
            Assert.Empty(p.Inlines.OfType<C1Hyperlink>());
            Assert.Equal("see here now", doc.Text);
        }

        [Fact]
        public void MakeListGroupsParagraphsAndUndoListSplitsTheList()
        {
            var doc = Doc(Para("a"), Para("b"), Para("c"));
            // Offsets 0 to 5 span a, b and c with their two breaks, so all three paragraphs become
            // items of one list.
            new C1TextRange(doc, 0, 5).MakeList(TextMarkerStyle.Decimal);
            var list = Assert.IsType<C1List>(Assert.Single(doc.Blocks));
            Assert.Equal(3, list.ListItems.Count);
            Assert.Equal(TextMarkerStyle.Decimal, Assert.Single(new C1TextRange(doc, 2, 0).Lists).MarkerStyle);
            // Undoing the list at the middle item cuts it out as a plain paragraph, leaves a list
            // before and after it, and keeps the text unchanged.
            new C1TextRange(doc, 2, 0).UndoList();
            Assert.Equal(new[] { typeof(C1List), typeof(C1Paragraph), typeof(C1List) }, doc.Blocks.Select(b => b.GetType()));
            Assert.Equal("a\nb\nc", doc.Text);
        }

        [Fact]
        public void AGroupIsOneUndoStepAndUndoWorksInsideAnOpenGroup()
        {
            var doc = Doc(Para("abc"));
            var history = new DocumentHistory(doc);
            // Inserting at the end gives abcd, a break and e, and deleting offset 0 then removes
            // a. The group turns both edits into a single step.
            using (new DocumentHistoryGroup(history))
            {
                new C1TextRange(doc, 3, 0).Text = "d\ne";
                new C1TextRange(doc, 0, 1).Delete();
            }
            Assert.Equal("bcd\ne", doc.Text);
            using (new DocumentHistoryGroup(history))
            {
                new C1TextRange(doc, 1, 1).TrimRuns();
                // Undo while this group is still open reverts the earlier group, and the run split
                // inside this group does not become a step that would clear redo.
                history.Undo();
            }
            Assert.Equal("abc", doc.Text);
            Assert.True(history.CanRedo);
            history.Redo();
            Assert.Equal("bcd\ne", doc.Text);
            Assert.False(history.CanRedo);
        }

        [Fact]
        public void AGroupThatChangesNothingOfTheDocumentAddsNoStepAndKeepsRedo()
        {
            var doc = Doc(Para("abcdef"));
            var history = new DocumentHistory(doc);
            // An edit made outside any group is recorded as a step of its own, which this Undo
            // reverts.
            new C1TextRange(doc, 1, 3).Delete();
            history.Undo();
            // A view tool's click trims the selection's runs; Copy builds and edits a document of its own.
            using (new DocumentHistoryGroup(history))
            {
                // Splitting runs changes no text, and the deletion goes to copy, which has no
                // DocumentHistory, so closing the group adds no step.
                new C1TextRange(doc, 2, 2).TrimRuns();
                var copy = Doc(Para("ab"), Para("cd"));
                new C1TextRange(copy, 1, 2).Delete();
            }
            // The run split made in the group stays in place, and the redo step of the earlier
            // delete survives.
            Assert.Equal(new[] { "ab", "cd", "ef" }, RunTexts((C1Paragraph)doc.Blocks[0]));
            Assert.True(history.CanRedo);
            history.Redo();
            Assert.Equal("aef", doc.Text);
            history.Undo();
            // Undo restores the original single run, not the split runs that existed before Redo.
            // Since the delete was the only step, nothing is left to undo.
            Assert.Equal(new[] { "abcdef" }, RunTexts((C1Paragraph)doc.Blocks[0]));
            Assert.False(history.CanUndo);
        }

        [Fact]
        public void UndoAndRedoOfARangeEditKeepTheMovedContent()
        {
            var doc = Doc(Para("see here now"));
            var history = new DocumentHistory(doc);
            new C1TextRange(doc, 4, 4).MakeHyperlink(new Uri("http://example.com/"));
            history.Undo();
            var p = (C1Paragraph)doc.Blocks[0];
            Assert.Empty(p.Inlines.OfType<C1Hyperlink>());
            Assert.Equal("see here now", doc.Text);
            history.Redo();
            Assert.Equal("here", new C1TextRange(doc, 4, 4).Text);
            // Redo puts one link back into the same paragraph object p that was taken after the
            // undo, and the link still holds the text here.
            Assert.Equal("here", ((C1Run)Assert.Single(p.Inlines.OfType<C1Hyperlink>()).Inlines[0]).Text);
        }

        private static C1Document TableDoc(out C1Table table)
        {
            var doc = Doc(Para("x"));
            // An empty range at offset 0 inserts a 2 by 2 table before the paragraph x. The loop
            // below relies on each new cell starting with one paragraph that holds one run.
            table = new C1TextRange(doc, 0, 0).InsertTable(2, 2);
            // Cell texts: a b / c d, after the table the paragraph "x".
            var texts = new[] { "a", "b", "c", "d" };
            for (int i = 0; i < 4; i++)
            {
                // Index i maps to row i / 2 and column i % 2, so i = 3 fills row 1, column 1 with
                // d.
                var cell = table.Rows[i / 2].Cells[i % 2];
                ((C1Run)((C1Paragraph)cell.Blocks[0]).Inlines[0]).Text = texts[i];
            }
            return doc;
        }

        [Fact]
        public void TableCellsAreLinesAndEditRangesFollowTheCellRectangle()
        {
            var doc = TableDoc(out var table);
            Assert.Equal("a\nb\nc\nd\nx", doc.Text);
            var range = new C1TextRange(doc, 2, 4); // from cell b to cell c
            // Cell b is the top right cell and cell c the bottom left, so the rectangle between
            // them covers all four cells, listed row by row.
            Assert.Equal(new[] { "a", "b", "c", "d" }, range.EditRanges.Select(r => r.Text));
            Assert.Equal(table, range.Table);
            // Offset 8 lies in the paragraph x after the table, so no table is found there.
            Assert.Null(new C1TextRange(doc, 8, 0).Table);
        }

        [Fact]
        public void MergeCellsSpansTheRectangleAndUnmergeRestoresIt()
        {
            var doc = TableDoc(out var table);
            var range = new C1TextRange(doc, 0, 3); // cells a and b
            Assert.True(range.CanMergeCells());
            // Merging the two cells of row 0 leaves one cell spanning two columns, and its content
            // holds the paragraphs of both cells.
            var merged = range.MergeCells();
            Assert.Equal(2, merged.ColumnSpan);
            Assert.Equal("a\nb", merged.ContentRange.Text);
            Assert.Single(table.Rows[0].Cells);
            Assert.True(merged.ContentRange.CanUnmergeCell());
            // Unmerging splits row 0 back into two cells, and the merged cell object stays with
            // its span reset to 1.
            merged.ContentRange.UnmergeCell();
            Assert.Equal(2, table.Rows[0].Cells.Count);
            Assert.Equal(1, merged.ColumnSpan);
        }

        [Fact]
        public void RowsAndColumnsAreInsertedAndDeletedAroundTheSelection()
        {
            var doc = TableDoc(out var table);
            new C1TextRange(doc, 0, 0).InsertRowsBelow();
            Assert.Equal(3, table.Rows.Count);
            // A row is added below row 0, and its two empty cells show up as two empty lines
            // between b and c.
            Assert.Equal("a\nb\n\n\nc\nd\nx", doc.Text);
            new C1TextRange(doc, 2, 0).InsertColumnsRight();
            Assert.Equal(3, table.Columns.Count);
            Assert.All(table.Rows, r => Assert.Equal(3, r.Cells.Count));
            new C1TextRange(doc, 0, 0).DeleteColumns();
            // Offset 0 is in cell a, so column 0 goes. That leaves b and an empty cell, then two
            // empty cells, then d and an empty cell.
            Assert.Equal("b\n\n\n\nd\n\nx", doc.Text);
            // Offset 0 is now cell b in row 0, so that row goes. DeleteTable afterwards leaves
            // only x.
            new C1TextRange(doc, 0, 0).DeleteRows();
            Assert.Equal(2, table.Rows.Count);
            new C1TextRange(doc, 0, 0).DeleteTable();
            Assert.Equal("x", doc.Text);
        }
    }
}
