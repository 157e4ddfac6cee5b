using System;
using System.Collections.Generic;
using System.Text;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// The offsets of a document's paragraphs, taken when it is made. Every paragraph (those in
    /// lists and table cells included) is one line of the document's text; the line break between
    /// two paragraphs is "\n" and takes one offset; a run's characters take one each, and an
    /// embedded element one (U+FFFC).
    /// </summary>
    internal sealed class TextMap
    {
        internal const char ObjectChar = '\uFFFC';

        internal struct Line
        {
            public C1Paragraph Paragraph;
            public int Start;
            public int Length;
            public int End => Start + Length;
        }

        public readonly List<Line> Lines = new List<Line>();
        public readonly int Length;
        private string _text;

        /// <summary>
        /// A snapshot: later edits are not seen, so a new map is needed after each change.
        /// </summary>
        public TextMap(C1Document doc)
        {
            int pos = 0;
            foreach (var p in Paragraphs(doc))
            {
                // Every line but the first follows a break. Example: paragraphs of lengths 3, 0
                // and 2 start at 0, 4 and 5, and Length is 7.
                if (Lines.Count > 0) pos++;
                var len = LengthOf(p.Inlines);
                Lines.Add(new Line { Paragraph = p, Start = pos, Length = len });
                pos += len;
            }
            Length = pos;
        }

        public string Text
        {
            get
            {
                // Built on first use and kept.
                if (_text == null)
                {
                    var sb = new StringBuilder(Length);
                    foreach (var line in Lines)
                    {
                        // Only the first line starts at 0, since every later one comes after a
                        // break.
                        if (line.Start > 0) sb.Append('\n');
                        AppendText(sb, line.Paragraph.Inlines);
                    }
                    _text = sb.ToString();
                }
                return _text;
            }
        }

        // The paragraphs under an element, in document order.
        internal static IEnumerable<C1Paragraph> Paragraphs(C1TextElement e)
        {
            // A paragraph is a leaf; its inlines are not searched for blocks.
            if (e is C1Paragraph p)
            {
                yield return p;
                yield break;
            }
            foreach (C1TextElement child in e)
            {
                // Only block children can hold paragraphs.
                if (child is C1Block)
                {
                    foreach (var q in Paragraphs(child)) yield return q;
                }
            }
        }

        internal static int LengthOf(IEnumerable<C1Inline> inlines)
        {
            int len = 0;
            foreach (var inline in inlines) len += LengthOf(inline);
            return len;
        }

        internal static int LengthOf(C1Inline inline)
        {
            if (inline is C1Run run) return run.Text.Length;
            if (inline is C1Span span) return LengthOf(span.Inlines);
            // Any other inline is an embedded element, one offset.
            return 1;
        }

        internal static void AppendText(StringBuilder sb, IEnumerable<C1Inline> inlines)
        {
            foreach (var inline in inlines)
            {
                if (inline is C1Run run) sb.Append(run.Text);
                else if (inline is C1Span span) AppendText(sb, span.Inlines);
                else sb.Append(ObjectChar);
            }
        }

        /// <summary>Index of the line that holds the offset (a line holds its end too).</summary>
        public int IndexAt(int offset)
        {
            int lo = 0, hi = Lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (Lines[mid].End < offset) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>The lines a range touches: the one holding an empty range, else those whose text or break it covers.</summary>
        public List<Line> LinesIn(int start, int end)
        {
            var result = new List<Line>();
            // With no lines IndexAt would still return 0, which is not a valid index here.
            if (Lines.Count == 0) return result;
            for (int i = IndexAt(start); i < Lines.Count; i++)
            {
                var line = Lines[i];
                if (result.Count > 0 && line.Start >= end) break;
                result.Add(line);
            }
            return result;
        }

        public Line LineOf(C1Paragraph p)
        {
            foreach (var line in Lines)
            {
                if (line.Paragraph == p) return line;
            }
            // A paragraph added after the map was built is not in it.
            throw new InvalidOperationException("The paragraph is not in the document.");
        }

        /// <summary>Gets the offsets of an element's content.</summary>
        public void GetSpan(C1TextElement e, out int start, out int end)
        {
            if (e is C1Document)
            {
                start = 0;
                end = Length;
                return;
            }
            if (e is C1Inline inline)
            {
                // The offset within the paragraph comes from walking its inlines, descending into
                // spans.
                var p = ParagraphOf(inline);
                int pos = 0;
                OffsetOf(p.Inlines, inline, ref pos);
                start = LineOf(p).Start + pos;
                end = start + LengthOf(inline);
                return;
            }
            // A block covers its lines from the first one's start to the last one's end.
            start = end = -1;
            foreach (var line in Lines)
            {
                if (!IsInside(line.Paragraph, e)) continue;
                if (start < 0) start = line.Start;
                end = line.End;
            }
            // A block that holds no paragraph has no span.
            if (start < 0) throw new InvalidOperationException("The element has no content in the document.");
        }

        internal static C1Paragraph ParagraphOf(C1TextElement e)
        {
            while (e != null && !(e is C1Paragraph)) e = e.Parent;
            // Null when the element has no paragraph above it.
            return (C1Paragraph)e;
        }

        internal static bool IsInside(C1TextElement e, C1TextElement ancestor)
        {
            for (; e != null; e = e.Parent)
            {
                if (e == ancestor) return true;
            }
            return false;
        }

        internal static T Ancestor<T>(C1TextElement e) where T : C1TextElement
        {
            // The search starts at the parent, so the element itself is never returned. A null
            // element gives null.
            for (e = e?.Parent; e != null; e = e.Parent)
            {
                if (e is T t) return t;
            }
            return null;
        }

        private static bool OffsetOf(IEnumerable<C1Inline> inlines, C1Inline target, ref int pos)
        {
            foreach (var inline in inlines)
            {
                if (inline == target) return true;
                // Only the span that holds the target is entered, and its result ends the search.
                if (inline is C1Span span && TextMap.IsInside(target, span))
                {
                    return OffsetOf(span.Inlines, target, ref pos);
                }
                pos += LengthOf(inline);
            }
            return false;
        }

        /// <summary>The leaves (runs and embedded elements) of some inlines, with their offsets from the first.</summary>
        internal static List<KeyValuePair<C1Inline, int>> Leaves(IEnumerable<C1Inline> inlines)
        {
            var list = new List<KeyValuePair<C1Inline, int>>();
            int pos = 0;
            AddLeaves(list, inlines, ref pos);
            return list;
        }

        /// <summary>
        /// Spans are flattened; pos counts from the first inline.
        /// </summary>
        private static void AddLeaves(List<KeyValuePair<C1Inline, int>> list, IEnumerable<C1Inline> inlines, ref int pos)
        {
            foreach (var inline in inlines)
            {
                if (inline is C1Span span)
                {
                    AddLeaves(list, span.Inlines, ref pos);
                }
                else
                {
                    list.Add(new KeyValuePair<C1Inline, int>(inline, pos));
                    pos += LengthOf(inline);
                }
            }
        }

        /// <summary>
        /// Splits runs and spans so that the offset falls between two inlines of the collection, and
        /// returns the index of the first inline after it.
        /// </summary>
        internal static int Split(ProxyCollection<C1Inline> inlines, int offset)
        {
            int pos = 0;
            for (int i = 0; i < inlines.Count; i++)
            {
                // An offset on an inline boundary needs no split. Offset 0 gives 0, and an offset
                // past the end gives Count.
                if (pos >= offset) return i;
                var inline = inlines[i];
                var len = LengthOf(inline);
                // The offset lies strictly inside this inline. An embedded element is one long, so
                // it is never split here.
                if (offset < pos + len)
                {
                    if (inline is C1Run run)
                    {
                        SplitRun(run, offset - pos);
                    }
                    else if (inline is C1Span span)
                    {
                        var j = Split(span.Inlines, offset - pos);
                        var tail = span.CloneEmpty();
                        // The span is cut in two: the inlines from j on move to an empty clone
                        // placed right after it.
                        while (span.Inlines.Count > j)
                        {
                            var moved = span.Inlines[j];
                            span.Inlines.RemoveAt(j);
                            tail.Inlines.Add(moved);
                        }
                        inlines.Insert(i + 1, tail);
                    }
                    return i + 1;
                }
                pos += len;
            }
            return inlines.Count;
        }

        /// <summary>Splits the run that holds the offset inside, leaving spans whole.</summary>
        internal static void SplitRuns(ProxyCollection<C1Inline> inlines, int offset)
        {
            int pos = 0;
            for (int i = 0; i < inlines.Count; i++)
            {
                var inline = inlines[i];
                var len = LengthOf(inline);
                // Only a strictly inside offset splits; at a boundary nothing changes.
                if (offset > pos && offset < pos + len)
                {
                    if (inline is C1Run run) SplitRun(run, offset - pos);
                    else if (inline is C1Span span) SplitRuns(span.Inlines, offset - pos);
                    return;
                }
                pos += len;
            }
        }

        // Splits a run in two at an offset inside it; the second part follows it with the same style.
        private static void SplitRun(C1Run run, int at)
        {
            // The run's parent is its paragraph or span, whose children take the new run.
            var inlines = (ProxyCollection<C1Inline>)run.Parent.Children;
            var tail = new C1Run();
            tail.CopyStyleFrom(run);
            // Example: "Hello" split at 2 leaves "He" and adds "llo".
            tail.Text = run.Text.Substring(at);
            run.Text = run.Text.Substring(0, at);
            inlines.Insert(inlines.IndexOf(run) + 1, tail);
        }
    }
}
