using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// A span of a document between two text offsets (see <see cref="C1Document.Text"/>). A
    /// formatting getter gives the value the whole range shares, or null where it is mixed; a
    /// setter applies the value to the whole range, splitting runs at the range's ends. An empty
    /// range reads and sets the format at its position.
    /// </summary>
    public partial class C1TextRange
    {
        private int _start, _end;

        public C1TextRange(C1Document document, int offset, int length)
        {
            Document = document;
            _start = Math.Min(offset, offset + length);
            _end = Math.Max(offset, offset + length);
        }

        public C1Document Document { get; }

        public C1TextPointer Start => new C1TextPointer(Document, _start);

        public C1TextPointer End => new C1TextPointer(Document, _end);

        /// <summary>The range's text; setting it replaces the range with plain text ("\n" starts a paragraph).</summary>
        public string Text
        {
            get
            {
                var map = new TextMap(Document);
                Bounds(map, out var s, out var e);
                return map.Text.Substring(s, e - s);
            }
            set
            {
                using (Edit())
                {
                    Delete();
                    var lines = C1Document.SplitLines(value ?? string.Empty);
                    var map = new TextMap(Document);
                    var line = LineAt(Document, ref map, _start);
                    var p = line.Paragraph;
                    var k = _start - line.Start;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (i > 0)
                        {
                            p = SplitParagraph(p, k);
                            k = 0;
                        }
                        InsertText(p, k, lines[i]);
                        k += lines[i].Length;
                    }
                    _end = _start + lines.Sum(l => l.Length) + lines.Count - 1;
                }
            }
        }

        #region positions

        // Clamps the range to the document.
        private void Bounds(TextMap map, out int start, out int end)
        {
            start = Math.Max(0, Math.Min(_start, map.Length));
            end = Math.Max(start, Math.Min(_end, map.Length));
        }

        // The line that holds an offset; a document with no paragraph gets an empty one.
        internal static TextMap.Line LineAt(C1Document doc, ref TextMap map, int offset)
        {
            if (map.Lines.Count == 0)
            {
                var p = new C1Paragraph();
                p.Inlines.Add(new C1Run());
                doc.Blocks.Add(p);
                map = new TextMap(doc);
            }
            offset = Math.Max(0, Math.Min(offset, map.Length));
            return map.Lines[map.IndexAt(offset)];
        }

        // One piece of the range within one paragraph, in offsets from the paragraph's start.
        private struct Piece
        {
            public C1Paragraph Paragraph;
            public int From, To, LineStart;
        }

        private List<Piece> Pieces(TextMap map)
        {
            Bounds(map, out var s, out var e);
            return map.LinesIn(s, e).Select(l => new Piece
            {
                Paragraph = l.Paragraph,
                From = Math.Max(s, l.Start) - l.Start,
                To = Math.Min(e, l.End) - l.Start,
                LineStart = l.Start
            }).ToList();
        }

        private IEnumerable<C1Paragraph> Paragraphs => Pieces(new TextMap(Document)).Select(x => x.Paragraph);

        private bool IsEmpty => _start == _end;

        // Makes a compound edit one undo step.
        private DocumentHistoryGroup Edit() => new DocumentHistoryGroup(Document.History);

        #endregion

        #region editing

        /// <summary>Splits the runs at the range's ends, so that each run is wholly in or out of it.</summary>
        public void TrimRuns()
        {
            using (Edit())
            {
                var history = Document.History;
                if (history != null) history.Splitting = true;
                try
                {
                    foreach (var piece in Pieces(new TextMap(Document)))
                    {
                        TextMap.SplitRuns(piece.Paragraph.Inlines, piece.To);
                        TextMap.SplitRuns(piece.Paragraph.Inlines, piece.From);
                    }
                }
                finally
                {
                    if (history != null) history.Splitting = false;
                }
            }
        }

        /// <summary>Removes the range's content; paragraphs it joins are merged, unless they are in different table cells.</summary>
        public void Delete()
        {
            using (Edit())
            {
                var map = new TextMap(Document);
                Bounds(map, out var s, out var e);
                _start = _end = s;
                if (s == e) return;
                var lines = map.LinesIn(s, e);
                // A range that ends at a paragraph's start takes the break before it, so it joins that paragraph too.
                if (lines[lines.Count - 1].End < e) lines.Add(map.Lines[map.IndexAt(e)]);
                var first = lines[0];
                var last = lines[lines.Count - 1];
                DeleteInline(first.Paragraph, s - first.Start, Math.Min(e, first.End) - first.Start);
                if (lines.Count == 1) return;
                DeleteInline(last.Paragraph, 0, Math.Min(e, last.End) - last.Start);

                var removedTables = new HashSet<C1Table>();
                for (int i = 1; i < lines.Count - 1; i++)
                {
                    var p = lines[i].Paragraph;
                    // A table wholly inside the range goes; elsewhere a cell keeps an empty paragraph.
                    C1Table whole = null;
                    for (var t = TextMap.Ancestor<C1Table>(p); t != null; t = TextMap.Ancestor<C1Table>(t))
                    {
                        map.GetSpan(t, out var ts, out var te);
                        if (ts >= s && te <= e && !TextMap.IsInside(first.Paragraph, t) && !TextMap.IsInside(last.Paragraph, t)) whole = t;
                    }
                    if (whole != null)
                    {
                        if (removedTables.Add(whole)) RemoveBlock(whole);
                    }
                    else if (!removedTables.Any(t => TextMap.IsInside(p, t)))
                    {
                        RemoveParagraph(p);
                    }
                }
                if (TextMap.Ancestor<C1TableCell>(first.Paragraph) == TextMap.Ancestor<C1TableCell>(last.Paragraph))
                {
                    // A range from a paragraph's start takes it whole: the last one keeps its own format.
                    if (s == first.Start)
                    {
                        RemoveParagraph(first.Paragraph);
                        return;
                    }
                    var target = first.Paragraph.Inlines;
                    var source = last.Paragraph.Inlines;
                    var keep = target.Count == 1 && TextMap.LengthOf(target[0]) == 0 && source.Count > 0;
                    if (keep) target.RemoveAt(0);
                    while (source.Count > 0)
                    {
                        var inline = source[0];
                        source.RemoveAt(0);
                        target.Add(inline);
                    }
                    RemoveParagraph(last.Paragraph);
                }
            }
        }

        // Removes inlines between two offsets of a paragraph; an emptied paragraph keeps an empty
        // run with the first removed run's style, for the text typed next.
        private static void DeleteInline(C1Paragraph p, int from, int to)
        {
            if (from >= to) return;
            var inlines = p.Inlines;
            int i = TextMap.Split(inlines, from);
            int j = TextMap.Split(inlines, to);
            var leaves = TextMap.Leaves(inlines.Skip(i).Take(j - i));
            var firstRun = leaves.Select(x => x.Key).OfType<C1Run>().FirstOrDefault();
            for (; j > i; j--) inlines.RemoveAt(i);
            if (inlines.Count == 0)
            {
                var run = new C1Run();
                run.CopyStyleFrom(firstRun);
                inlines.Add(run);
            }
        }

        // Removes a paragraph, with the list items and lists it leaves empty; the last paragraph of
        // a table cell is emptied instead.
        private static void RemoveParagraph(C1Paragraph p)
        {
            if (p.Parent is C1TableCell cell && cell.Blocks.Count == 1)
            {
                DeleteInline(p, 0, TextMap.LengthOf(p.Inlines));
                return;
            }
            RemoveBlock(p);
        }

        private static void RemoveBlock(C1Block block)
        {
            C1TextElement e = block;
            while ((e.Parent is C1ListItem || e.Parent is C1List) && e.Parent.Children.Count == 1) e = e.Parent;
            e.Remove();
        }

        // Inserts plain text (no line break) at an offset of a paragraph: into the empty run
        // there, else the run before or after the offset, else a new run.
        private static void InsertText(C1Paragraph p, int k, string text)
        {
            if (text.Length == 0) return;
            var leaves = TextMap.Leaves(p.Inlines);
            var run = leaves.Where(x => x.Key is C1Run && x.Value == k && TextMap.LengthOf(x.Key) == 0).Select(x => (C1Run)x.Key).FirstOrDefault();
            if (run != null)
            {
                run.Text = text;
                return;
            }
            foreach (var leaf in leaves)
            {
                if (leaf.Key is C1Run r && leaf.Value < k && k <= leaf.Value + r.Text.Length)
                {
                    r.Text = r.Text.Insert(k - leaf.Value, text);
                    return;
                }
            }
            foreach (var leaf in leaves)
            {
                if (leaf.Key is C1Run r && leaf.Value == k)
                {
                    r.Text = text + r.Text;
                    return;
                }
            }
            run = new C1Run { Text = text };
            run.CopyStyleFrom(leaves.Where(x => x.Value < k).Select(x => x.Key).LastOrDefault() ?? leaves.Select(x => x.Key).FirstOrDefault());
            p.Inlines.Insert(TextMap.Split(p.Inlines, k), run);
        }

        // Splits a paragraph at an offset; the new paragraph (a new list item in a list) follows it.
        private static C1Paragraph SplitParagraph(C1Paragraph p, int k)
        {
            var inlines = p.Inlines;
            int i = TextMap.Split(inlines, k);
            var next = new C1Paragraph();
            next.CopyStyleFrom(p);
            while (inlines.Count > i)
            {
                var inline = inlines[i];
                inlines.RemoveAt(i);
                next.Inlines.Add(inline);
            }
            var lastRun = TextMap.Leaves(inlines).Select(x => x.Key).OfType<C1Run>().LastOrDefault();
            if (next.Inlines.Count == 0)
            {
                var run = new C1Run();
                run.CopyStyleFrom(lastRun);
                next.Inlines.Add(run);
            }
            if (inlines.Count == 0)
            {
                var run = new C1Run();
                run.CopyStyleFrom(TextMap.Leaves(next.Inlines).Select(x => x.Key).FirstOrDefault());
                inlines.Add(run);
            }
            if (p.Parent is C1ListItem item && item.Parent is C1List list && item.Blocks.IndexOf(p) == item.Blocks.Count - 1)
            {
                var newItem = new C1ListItem();
                newItem.CopyStyleFrom(item);
                newItem.Blocks.Add(next);
                list.ListItems.Insert(list.ListItems.IndexOf(item) + 1, newItem);
            }
            else
            {
                var blocks = p.Parent.Children;
                blocks.Insert(blocks.IndexOf(p) + 1, next);
            }
            return next;
        }

        #endregion

        #region parts

        /// <summary>
        /// The range split into the pieces that are edited apart: within one table, one range per
        /// selected cell (the rectangle from the cell at the start to the cell at the end); else
        /// one per cell it touches and per stretch outside tables.
        /// </summary>
        public IEnumerable<C1TextRange> EditRanges
        {
            get
            {
                var sel = Selected();
                if (sel != null)
                {
                    var cells = sel.Cells;
                    return cells.Count == 1 ? new[] { this } : cells.Select(c => c.ContentRange).ToList();
                }
                var pieces = Pieces(new TextMap(Document));
                var groups = new List<List<Piece>>();
                foreach (var piece in pieces)
                {
                    var cell = TextMap.Ancestor<C1TableCell>(piece.Paragraph);
                    if (groups.Count == 0 || TextMap.Ancestor<C1TableCell>(groups[groups.Count - 1][0].Paragraph) != cell)
                    {
                        groups.Add(new List<Piece>());
                    }
                    groups[groups.Count - 1].Add(piece);
                }
                if (groups.Count <= 1) return new[] { this };
                return groups.Select(g =>
                {
                    var from = g[0].LineStart + g[0].From;
                    var to = g[g.Count - 1].LineStart + g[g.Count - 1].To;
                    return new C1TextRange(Document, from, to - from);
                }).ToList();
            }
        }

        /// <summary>The runs that overlap the range.</summary>
        public IEnumerable<C1Run> Runs
        {
            get
            {
                var runs = new List<C1Run>();
                foreach (var piece in Pieces(new TextMap(Document)))
                {
                    foreach (var leaf in TextMap.Leaves(piece.Paragraph.Inlines))
                    {
                        if (leaf.Key is C1Run run && leaf.Value < piece.To && leaf.Value + run.Text.Length > piece.From) runs.Add(run);
                    }
                }
                return runs;
            }
        }

        /// <summary>The lists that hold paragraphs of the range.</summary>
        public IEnumerable<C1List> Lists => Paragraphs.Select(p => TextMap.Ancestor<C1List>(p)).Where(l => l != null).Distinct().ToList();

        /// <summary>The table cells the range selects (see <see cref="EditRanges"/>), or that hold its paragraphs.</summary>
        public IEnumerable<C1TableCell> Cells => Selected()?.Cells ?? Paragraphs.Select(p => TextMap.Ancestor<C1TableCell>(p)).Where(c => c != null).Distinct().ToList();

        /// <summary>The table at the range's start, or null outside tables.</summary>
        public C1Table Table => TextMap.Ancestor<C1Table>(Paragraphs.FirstOrDefault());

        // The runs and embedded elements wholly in the range; an empty range gets an empty run at
        // its position, to carry the format of the text typed there.
        private List<C1TextElement> InlinesToSet()
        {
            TrimRuns();
            var map = new TextMap(Document);
            var result = new List<C1TextElement>();
            foreach (var piece in Pieces(map))
            {
                var leaves = TextMap.Leaves(piece.Paragraph.Inlines);
                if (IsEmpty)
                {
                    var empty = leaves.FirstOrDefault(x => x.Value == piece.From && TextMap.LengthOf(x.Key) == 0).Key;
                    if (empty == null)
                    {
                        empty = new C1Run();
                        empty.CopyStyleFrom(leaves.Where(x => x.Value < piece.From).Select(x => x.Key).LastOrDefault() ?? leaves.Select(x => x.Key).FirstOrDefault());
                        var inlines = piece.Paragraph.Inlines;
                        inlines.Insert(TextMap.Split(inlines, piece.From), empty);
                    }
                    result.Add(empty);
                    continue;
                }
                foreach (var leaf in leaves)
                {
                    var len = TextMap.LengthOf(leaf.Key);
                    if (leaf.Value >= piece.From && leaf.Value + len <= piece.To && (len > 0 || leaf.Value > piece.From && leaf.Value < piece.To)) result.Add(leaf.Key);
                }
            }
            return result;
        }

        // The elements whose format the range shows: its runs and embedded elements, or for an
        // empty range the empty run there, else the inline before it, else the one after it,
        // else the paragraph.
        private List<C1TextElement> InlinesToRead()
        {
            var result = new List<C1TextElement>();
            foreach (var piece in Pieces(new TextMap(Document)))
            {
                var leaves = TextMap.Leaves(piece.Paragraph.Inlines);
                if (IsEmpty)
                {
                    var at = leaves.FirstOrDefault(x => x.Value == piece.From && TextMap.LengthOf(x.Key) == 0).Key
                        ?? leaves.Where(x => x.Value < piece.From).Select(x => x.Key).LastOrDefault()
                        ?? leaves.Select(x => x.Key).FirstOrDefault();
                    result.Add((C1TextElement)at ?? piece.Paragraph);
                    continue;
                }
                foreach (var leaf in leaves)
                {
                    if (leaf.Value < piece.To && leaf.Value + TextMap.LengthOf(leaf.Key) > piece.From) result.Add(leaf.Key);
                }
            }
            return result;
        }

        // The value all the elements share, or null.
        private static object Common(IEnumerable<C1TextElement> elements, C1StyleProperty property)
        {
            object value = null;
            bool first = true;
            foreach (var e in elements)
            {
                var v = e.GetValue(property);
                if (first)
                {
                    value = v;
                    first = false;
                }
                else if (!Equals(value, v))
                {
                    return null;
                }
            }
            return value;
        }

        private object GetInline(C1StyleProperty property) => Common(InlinesToRead(), property);

        private void SetInline(C1StyleProperty property, object value)
        {
            using (Edit())
            {
                foreach (var e in InlinesToSet()) e.SetValue(property, value);
            }
        }

        private object GetBlock(C1StyleProperty property) => Common(Paragraphs, property);

        private void SetBlock(C1StyleProperty property, object value)
        {
            using (Edit())
            {
                foreach (var p in Paragraphs.ToList()) p.SetValue(property, value);
            }
        }

        #endregion

        #region character and paragraph format

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetInline(C1TextElement.FontFamilyProperty); }
            set { SetInline(C1TextElement.FontFamilyProperty, value); }
        }

        /// <summary>Font size in pixels.</summary>
        public double? FontSize
        {
            get { return (double?)GetInline(C1TextElement.FontSizeProperty); }
            set { if (value != null) SetInline(C1TextElement.FontSizeProperty, value.Value); }
        }

        public FontStyle? FontStyle
        {
            get { return (FontStyle?)GetInline(C1TextElement.FontStyleProperty); }
            set { if (value != null) SetInline(C1TextElement.FontStyleProperty, value.Value); }
        }

        /// <summary>The shared decorations (null for none or mixed).</summary>
        public C1TextDecorationCollection TextDecorations
        {
            get { return (C1TextDecorationCollection)GetInline(C1TextElement.TextDecorationsProperty); }
            set { SetInline(C1TextElement.TextDecorationsProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetInline(C1TextElement.ForegroundProperty); }
            set { SetInline(C1TextElement.ForegroundProperty, value); }
        }

        /// <summary>The background of the text (highlight).</summary>
        public Brush InlineBackground
        {
            get { return (Brush)GetInline(C1TextElement.BackgroundProperty); }
            set { SetInline(C1TextElement.BackgroundProperty, value); }
        }

        /// <summary>The background of the paragraphs.</summary>
        public Brush BlockBackground
        {
            get { return (Brush)GetBlock(C1TextElement.BackgroundProperty); }
            set { SetBlock(C1TextElement.BackgroundProperty, value); }
        }

        /// <summary>Baseline, Subscript or Superscript placement of the text.</summary>
        public C1VerticalAlignment? InlineAlignment
        {
            get { return (C1VerticalAlignment?)GetInline(C1TextElement.InlineAlignmentProperty); }
            set { SetInline(C1TextElement.InlineAlignmentProperty, value ?? C1VerticalAlignment.Baseline); }
        }

        public C1TextAlignment? TextAlignment
        {
            get { return (C1TextAlignment?)GetBlock(C1Block.TextAlignmentProperty); }
            set { if (value != null) SetBlock(C1Block.TextAlignmentProperty, value.Value); }
        }

        /// <summary>The first paragraph's margin; setting it sets every paragraph's.</summary>
        public Thickness Margin
        {
            get { return (Thickness)(Paragraphs.FirstOrDefault()?.GetValue(C1TextElement.MarginProperty) ?? new Thickness()); }
            set { SetBlock(C1TextElement.MarginProperty, value); }
        }

        /// <summary>The first paragraph's padding; setting it sets every paragraph's.</summary>
        public Thickness Padding
        {
            get { return (Thickness)(Paragraphs.FirstOrDefault()?.GetValue(C1Block.PaddingProperty) ?? new Thickness()); }
            set { SetBlock(C1Block.PaddingProperty, value); }
        }

        #endregion

        #region case

        public void ToLowercase() => ChangeCase((c, prev) => char.ToLower(c));

        public void ToUppercase() => ChangeCase((c, prev) => char.ToUpper(c));

        /// <summary>Makes each word's first letter upper case and its other letters lower case.</summary>
        public void CapitalizeWords() => ChangeCase((c, prev) => char.IsLetterOrDigit(prev) || prev == '\'' ? char.ToLower(c) : char.ToUpper(c));

        public void ToggleCase() => ChangeCase((c, prev) => char.IsUpper(c) ? char.ToLower(c) : char.ToUpper(c));

        // Maps each character of the range's runs, given the character before it in its paragraph.
        private void ChangeCase(Func<char, char, char> map)
        {
            using (Edit())
            {
                TrimRuns();
                foreach (var piece in Pieces(new TextMap(Document)))
                {
                    var sb = new StringBuilder();
                    TextMap.AppendText(sb, piece.Paragraph.Inlines);
                    var text = sb.ToString();
                    foreach (var leaf in TextMap.Leaves(piece.Paragraph.Inlines))
                    {
                        if (!(leaf.Key is C1Run run) || leaf.Value < piece.From || leaf.Value + run.Text.Length > piece.To) continue;
                        var chars = run.Text.ToCharArray();
                        for (int i = 0; i < chars.Length; i++)
                        {
                            var at = leaf.Value + i;
                            chars[i] = map(chars[i], at > 0 ? text[at - 1] : ' ');
                        }
                        run.Text = new string(chars);
                    }
                }
            }
        }

        #endregion

        #region hyperlinks and lists

        /// <summary>Makes the range's content in each paragraph a hyperlink to the uri, replacing links there.</summary>
        public void MakeHyperlink(Uri uri)
        {
            using (Edit())
            {
                RemoveHyperlinks();
                foreach (var piece in Pieces(new TextMap(Document)))
                {
                    if (piece.From >= piece.To) continue;
                    var inlines = piece.Paragraph.Inlines;
                    int i = TextMap.Split(inlines, piece.From);
                    int j = TextMap.Split(inlines, piece.To);
                    var link = new C1Hyperlink { NavigateUri = uri };
                    for (; j > i; j--)
                    {
                        var inline = inlines[i];
                        inlines.RemoveAt(i);
                        link.Inlines.Add(inline);
                    }
                    inlines.Insert(i, link);
                }
            }
        }

        /// <summary>Turns the hyperlinks in the range (or, for an empty range, the one around it) back into plain content.</summary>
        public void RemoveHyperlinks()
        {
            using (Edit())
            {
                foreach (var piece in Pieces(new TextMap(Document)))
                {
                    var inlines = piece.Paragraph.Inlines;
                    int i, j;
                    if (piece.From == piece.To)
                    {
                        var leaf = TextMap.Leaves(inlines).LastOrDefault(x => x.Value < piece.From && x.Value + TextMap.LengthOf(x.Key) >= piece.From).Key;
                        var link = leaf == null ? null : leaf as C1Hyperlink ?? TextMap.Ancestor<C1Hyperlink>(leaf);
                        if (link != null) Unwrap(link);
                        continue;
                    }
                    i = TextMap.Split(inlines, piece.From);
                    j = TextMap.Split(inlines, piece.To);
                    var found = new List<C1Hyperlink>();
                    foreach (var inline in inlines.Skip(i).Take(j - i)) FindLinks(inline, found);
                    foreach (var link in found) Unwrap(link);
                }
            }
        }

        private static void FindLinks(C1Inline inline, List<C1Hyperlink> found)
        {
            if (inline is C1Hyperlink link) found.Add(link);
            else if (inline is C1Span span) foreach (var child in span.Inlines) FindLinks(child, found);
        }

        // Moves a span's inlines to its place and removes it.
        private static void Unwrap(C1Span span)
        {
            var inlines = (ProxyCollection<C1Inline>)span.Parent.Children;
            int index = inlines.IndexOf(span);
            span.Remove();
            while (span.Inlines.Count > 0)
            {
                var inline = span.Inlines[0];
                span.Inlines.RemoveAt(0);
                inline.CopyStyleFrom(span, false);
                inlines.Insert(index++, inline);
            }
        }

        /// <summary>
        /// Makes the range's paragraphs a list of the given style: paragraphs already in a list
        /// give it the style, the others are put into new lists.
        /// </summary>
        public void MakeList(TextMarkerStyle style)
        {
            using (Edit())
            {
                var paragraphs = Paragraphs.ToList();
                C1List current = null;
                foreach (var p in paragraphs)
                {
                    if (p.Parent is C1ListItem item && item.Parent is C1List existing)
                    {
                        existing.MarkerStyle = style;
                        current = null;
                        continue;
                    }
                    var blocks = p.Parent.Children;
                    int index = blocks.IndexOf(p);
                    // A paragraph that directly follows the list just made joins it.
                    if (current == null || current.Parent != p.Parent || blocks.IndexOf(current) != index - 1)
                    {
                        current = new C1List { MarkerStyle = style };
                        p.Remove();
                        blocks.Insert(index, current);
                    }
                    else
                    {
                        p.Remove();
                    }
                    var newItem = new C1ListItem();
                    newItem.Blocks.Add(p);
                    current.ListItems.Add(newItem);
                }
            }
        }

        /// <summary>Takes the range's paragraphs out of their lists, splitting a list where needed.</summary>
        public void UndoList()
        {
            using (Edit())
            {
                foreach (var p in Paragraphs.ToList())
                {
                    if (!(p.Parent is C1ListItem item) || !(item.Parent is C1List list)) continue;
                    var blocks = list.Parent.Children;
                    int at = blocks.IndexOf(list) + 1;
                    int index = list.ListItems.IndexOf(item);
                    // Items after this one move to a new list after it.
                    if (index < list.ListItems.Count - 1)
                    {
                        var rest = new C1List();
                        rest.CopyStyleFrom(list);
                        while (list.ListItems.Count > index + 1)
                        {
                            var moved = list.ListItems[index + 1];
                            list.ListItems.RemoveAt(index + 1);
                            rest.ListItems.Add(moved);
                        }
                        blocks.Insert(at, rest);
                    }
                    list.ListItems.RemoveAt(index);
                    while (item.Blocks.Count > 0)
                    {
                        var block = item.Blocks[0];
                        item.Blocks.RemoveAt(0);
                        blocks.Insert(at++, block);
                    }
                    if (list.ListItems.Count == 0) list.Remove();
                }
            }
        }

        #endregion
    }
}
