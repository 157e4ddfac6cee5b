// Stand-in for the rich text editor's renderer: the surface of C1RichTextBox is a read-only WPF
// RichTextBox showing a FlowDocument built from the C1Document (paragraphs, runs with their
// formatting, lists, tables, hyperlinks, images), rebuilt when the document changes. It shows the
// box's Selection and hands the mouse selection back, mapping its TextPointers to the model's text
// offsets. Typing into it is not part of this stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF.RichTextBox.Documents;
using WpfMarkerStyle = System.Windows.TextMarkerStyle;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// A read-only WPF RichTextBox that shows the owner's C1Document. Rebuild fills a flat list of
    /// pieces in model-offset order, and PointerAt and OffsetOf search that list to translate
    /// between view TextPointers and model text offsets. Neither mapping finds any content until
    /// Rebuild has run at least once.
    /// </summary>
    internal class C1RichTextBoxView : System.Windows.Controls.RichTextBox
    {
        // A run or an embedded element of the view, with the model's offset of its first character.
        private struct Piece
        {
            /// <summary>
            /// The view run or embedded container; its ContentStart is where the piece's model
            /// offsets begin.
            /// </summary>
            public TextElement Element;
            public Paragraph Paragraph;
            /// <summary>
            /// Start is the model offset of the first character. Length comes from
            /// TextMap.LengthOf, and is 0 for the empty run of a line that has none.
            /// </summary>
            public int Start, Length;
        }

        private readonly C1RichTextBox _owner;
        /// <summary>
        /// Pieces are added in document order while building, so their Start values never decrease.
        /// The binary searches in PointerAt and OffsetOf rely on this.
        /// </summary>
        private readonly List<Piece> _pieces = new List<Piece>();
        /// <summary>
        /// The model offset of each view paragraph's first character. OffsetOf uses it when a
        /// position lies in a paragraph that no earlier piece belongs to.
        /// </summary>
        private readonly Dictionary<Paragraph, int> _lineStarts = new Dictionary<Paragraph, int>();
        /// <summary>
        /// _pos is the running model offset during a build. _lines counts the paragraphs built so
        /// far, at any nesting depth, so a break is counted only between paragraphs.
        /// </summary>
        private int _pos, _lines;
        private double _zoom;
        /// <summary>
        /// _updating is set while the view changes its own Document or Selection, so that
        /// OnSelectionChanged does not report those changes back to the owner.
        /// </summary>
        private bool _gridlines, _updating;

        public C1RichTextBoxView(C1RichTextBox owner)
        {
            _owner = owner;
            IsReadOnly = true;
            IsReadOnlyCaretVisible = true;
            // Lets hyperlinks and embedded elements take clicks even though the box is read-only.
            IsDocumentEnabled = true;
            IsInactiveSelectionHighlightEnabled = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            SelectionChanged += OnSelectionChanged;
            // Registered with handledEventsToo set to true, because the RichTextBox marks the
            // button-up of a selection drag as handled.
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) => _owner.OnViewMouseSelectionCompleted()), true);
        }

        #region building the flow document

        public void Rebuild()
        {
            _pieces.Clear();
            _lineStarts.Clear();
            _pos = _lines = 0;
            // A zoom of zero or less falls back to 1.
            _zoom = _owner.Zoom > 0 ? _owner.Zoom : 1;
            // Gridlines are shown whenever any painter is present, whatever its type.
            _gridlines = _owner.Painters.Count > 0;
            var doc = _owner.Document;
            var flow = new FlowDocument { FontSize = doc.FontSize * _zoom };
            if (doc.FontFamily != null) flow.FontFamily = doc.FontFamily;
            // With NoWrap, or in Print mode, the page gets a fixed width scaled by zoom. Draft
            // mode with wrapping leaves PageWidth unset.
            if (_owner.TextWrapping == TextWrapping.NoWrap)
            {
                flow.PageWidth = 10000 * _zoom;
            }
            else if (_owner.ViewMode == TextViewMode.Print)
            {
                flow.PageWidth = 816 * _zoom;
            }
            flow.PagePadding = new Thickness((_owner.ViewMode == TextViewMode.Print ? 96 : 4) * _zoom);
            AddBlocks(flow.Blocks, doc);
            // Replacing the Document changes the view's selection. The flag keeps that change from
            // reaching the owner, and ShowSelection then restores the model's selection on the new
            // pieces.
            _updating = true;
            Document = flow;
            _updating = false;
            ShowSelection();
        }

        private void AddBlocks(BlockCollection blocks, C1TextElement parent)
        {
            // The paragraph, list and table cases are tested before the C1Block case. Any other
            // C1Block becomes a Section with its children built recursively, and children that
            // match none of the four tests are skipped.
            foreach (C1TextElement child in parent)
            {
                if (child is C1Paragraph p)
                {
                    blocks.Add(BuildParagraph(p));
                }
                else if (child is C1List list)
                {
                    // The marker style is mapped by name, so the model's value must match a WPF
                    // TextMarkerStyle member; Enum.Parse throws for any other name.
                    var view = new List { MarkerStyle = (WpfMarkerStyle)Enum.Parse(typeof(WpfMarkerStyle), list.MarkerStyle.ToString()) };
                    FormatBlock(view, list);
                    // Zero model padding is cleared, so the list keeps WPF's default padding
                    // rather than none.
                    if (list.Padding == new Thickness()) view.ClearValue(Block.PaddingProperty);
                    foreach (var item in list.ListItems)
                    {
                        var viewItem = new ListItem();
                        Format(viewItem, item);
                        AddBlocks(viewItem.Blocks, item);
                        view.ListItems.Add(viewItem);
                    }
                    blocks.Add(view);
                }
                else if (child is C1Table table)
                {
                    blocks.Add(BuildTable(table));
                }
                else if (child is C1Block)
                {
                    var section = new Section();
                    FormatBlock(section, (C1Block)child);
                    AddBlocks(section.Blocks, child);
                    blocks.Add(section);
                }
            }
        }

        private Paragraph BuildParagraph(C1Paragraph p)
        {
            // Each paragraph after the first counts one offset for its break. For "ab" followed by
            // "cd", the first paragraph starts at 0 and covers 0 to 2, and the second starts at 3.
            if (_lines++ > 0) _pos++;
            var view = new Paragraph();
            FormatBlock(view, p);
            // The model's line height is a multiple of single spacing, about 1.15 times the font size.
            if (p.LineHeight > 0 && p.LineHeight != 1) view.LineHeight = p.LineHeight * p.FontSize * 1.15 * _zoom;
            _lineStarts[view] = _pos;
            // Counting the pieces before the inlines are added shows whether this line added any.
            int pieces = _pieces.Count;
            AddInlines(view.Inlines, p.Inlines, view);
            // A line with no run gets an empty one, so that its offset has a place in the view.
            if (_pieces.Count == pieces)
            {
                var empty = new Run();
                view.Inlines.Add(empty);
                _pieces.Add(new Piece { Element = empty, Paragraph = view, Start = _pos });
            }
            return view;
        }

        /// <summary>
        /// Spans recurse and get no piece of their own. Only runs and embedded containers become
        /// pieces, so offsets advance on leaves only.
        /// </summary>
        private void AddInlines(InlineCollection inlines, IEnumerable<C1Inline> children, Paragraph paragraph)
        {
            foreach (var child in children)
            {
                Inline view;
                if (child is C1Run run)
                {
                    view = new Run(run.Text);
                }
                else if (child is C1Span span)
                {
                    var viewSpan = span is C1Hyperlink ? new Hyperlink() : new Span();
                    // The handler captures the model hyperlink; the owner decides by
                    // NavigationMode or the Ctrl key whether to raise RequestNavigate.
                    if (span is C1Hyperlink model) ((Hyperlink)viewSpan).Click += (s, e) => _owner.OnHyperlinkClick(model);
                    AddInlines(viewSpan.Inlines, span.Inlines, paragraph);
                    Format(viewSpan, span);
                    inlines.Add(viewSpan);
                    continue;
                }
                else
                {
                    // Any inline that is neither a run nor a span must be a C1InlineUIContainer,
                    // or this cast throws.
                    view = new InlineUIContainer(BuildEmbedded((C1InlineUIContainer)child));
                }
                Format(view, child);
                // Only Underline is mapped; other decoration values leave the view's decorations
                // unset.
                if (child.TextDecorations == C1TextDecorations.Underline) view.TextDecorations = System.Windows.TextDecorations.Underline;
                if (child.InlineAlignment == C1VerticalAlignment.Subscript) view.BaselineAlignment = BaselineAlignment.Subscript;
                if (child.InlineAlignment == C1VerticalAlignment.Superscript) view.BaselineAlignment = BaselineAlignment.Superscript;
                inlines.Add(view);
                // _pos advances by TextMap's length for every leaf, runs and embedded elements
                // alike.
                var length = TextMap.LengthOf(child);
                _pieces.Add(new Piece { Element = view, Paragraph = paragraph, Start = _pos, Length = length });
                _pos += length;
            }
        }

        // An image shows its bitmap; other content shows through its template.
        private UIElement BuildEmbedded(C1InlineUIContainer container)
        {
            FrameworkElement view;
            var content = container.Content;
            // An Image element is unwrapped to its source, so the view gets a new Image that shows
            // the same bitmap.
            if (content is Image image) content = image.Source;
            if (content is ImageSource source) view = new Image { Source = source, Stretch = Stretch.Fill };
            else if (content is UIElement) view = new TextBlock { Text = "\uFFFC" };
            else view = new ContentPresenter { Content = content, ContentTemplate = container.ContentTemplate };
            // Only absolute sizes are applied, scaled by zoom; otherwise the element keeps its
            // natural size.
            if (container.Width.IsAbsolute) view.Width = container.Width.Value * _zoom;
            if (container.Height.IsAbsolute) view.Height = container.Height.Value * _zoom;
            return view;
        }

        private Table BuildTable(C1Table table)
        {
            // With zero spacing, neighbouring cell borders meet.
            var view = new Table { CellSpacing = 0 };
            FormatBlock(view, table);
            foreach (var column in table.Columns)
            {
                var width = column.Width;
                // Absolute widths are scaled by zoom, star widths keep their weight, and any other
                // unit becomes 1*. Columns of 2* and Auto therefore split the width 2 to 1.
                view.Columns.Add(new TableColumn
                {
                    Width = width.IsAbsolute ? new GridLength(width.Value * _zoom)
                        : new GridLength(width.UnitType == C1LengthUnitType.Star ? width.Value : 1, GridUnitType.Star)
                });
            }
            var group = new TableRowGroup();
            foreach (var row in table.Rows)
            {
                var viewRow = new TableRow();
                Format(viewRow, row);
                foreach (var cell in row.Cells)
                {
                    var viewCell = new TableCell { ColumnSpan = cell.ColumnSpan, RowSpan = cell.RowSpan };
                    Format(viewCell, cell);
                    viewCell.Padding = Scale(cell.Padding);
                    viewCell.TextAlignment = Alignment(cell.TextAlignment);
                    // A cell's own border wins. With no border brush and gridlines on, it gets a
                    // light gray border of 0.5 that is not scaled by zoom; otherwise it has none.
                    if (cell.BorderBrush != null)
                    {
                        viewCell.BorderBrush = cell.BorderBrush;
                        viewCell.BorderThickness = Scale(cell.BorderThickness);
                    }
                    else if (_gridlines)
                    {
                        viewCell.BorderBrush = Brushes.LightGray;
                        viewCell.BorderThickness = new Thickness(0.5);
                    }
                    AddBlocks(viewCell.Blocks, cell);
                    viewRow.Cells.Add(viewCell);
                }
                group.Rows.Add(viewRow);
            }
            view.RowGroups.Add(group);
            return view;
        }

        // The character formatting every element shows: the model's values, inherited ones included.
        private void Format(TextElement view, C1TextElement model)
        {
            // A null family or brush, or a size of zero or less, is left unset so the view
            // inherits it; weight and style are always copied.
            if (model.FontFamily != null) view.FontFamily = model.FontFamily;
            if (model.FontSize > 0) view.FontSize = model.FontSize * _zoom;
            view.FontWeight = model.FontWeight;
            view.FontStyle = model.FontStyle;
            if (model.Foreground != null) view.Foreground = model.Foreground;
            if (model.Background != null) view.Background = model.Background;
        }

        private void FormatBlock(Block view, C1Block model)
        {
            Format(view, model);
            // Margin and padding are scaled by zoom; border thickness is applied only together
            // with a brush.
            view.Margin = Scale(model.Margin);
            view.Padding = Scale(model.Padding);
            view.TextAlignment = Alignment(model.TextAlignment);
            if (model.BorderBrush != null)
            {
                view.BorderBrush = model.BorderBrush;
                view.BorderThickness = Scale(model.BorderThickness);
            }
        }

        private Thickness Scale(Thickness t)
        {
            return new Thickness(t.Left * _zoom, t.Top * _zoom, t.Right * _zoom, t.Bottom * _zoom);
        }

        private static TextAlignment Alignment(C1TextAlignment alignment)
        {
            // Unlisted alignments show as Left.
            switch (alignment)
            {
                case C1TextAlignment.Right: return TextAlignment.Right;
                case C1TextAlignment.Center: return TextAlignment.Center;
                case C1TextAlignment.Justify: return TextAlignment.Justify;
                default: return TextAlignment.Left;
            }
        }

        #endregion

        #region selection and scrolling

        // The view position of a model offset: in the run that holds it, or at the end of the line
        // before it.
        private TextPointer PointerAt(int offset)
        {
            // Finds the last piece whose Start is at or before the offset. With an "ab" paragraph
            // and then an empty one, the pieces are {0,2} and {3,0}. Offset 2 gives the first
            // piece with k = 2, the end of "ab", and offset 3 gives the empty run.
            int lo = 0, hi = _pieces.Count - 1, found = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (_pieces[mid].Start <= offset)
                {
                    found = mid;
                    lo = mid + 1;
                }
                else hi = mid - 1;
            }
            // Offsets before the first piece map to the document start.
            if (found < 0) return Document.ContentStart;
            var piece = _pieces[found];
            int k = offset - piece.Start;
            // An offset past the piece's length, such as one beyond the document's end, maps to
            // the end of that piece.
            return k <= piece.Length ? piece.Element.ContentStart.GetPositionAtOffset(k) : piece.Element.ContentEnd;
        }

        // The model offset of a view position.
        private int OffsetOf(TextPointer position)
        {
            // Finds the last piece whose ContentStart is at or before the position.
            int lo = 0, hi = _pieces.Count - 1, found = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (_pieces[mid].Element.ContentStart.CompareTo(position) <= 0)
                {
                    found = mid;
                    lo = mid + 1;
                }
                else hi = mid - 1;
            }
            var paragraph = position.Paragraph;
            // A position in a paragraph other than the found piece's, such as the start of the
            // second paragraph before its run begins, returns that paragraph's line start, here 3.
            if (paragraph != null && (found < 0 || _pieces[found].Paragraph != paragraph) && _lineStarts.TryGetValue(paragraph, out var lineStart))
                return lineStart;
            if (found < 0) return 0;
            var piece = _pieces[found];
            // The symbol distance is clamped to [0, Length]. A position 7 symbols into a run of
            // length 5 that starts at 10 gives 15.
            return piece.Start + Math.Max(0, Math.Min(piece.Element.ContentStart.GetOffsetToPosition(position), piece.Length));
        }

        public void ShowSelection()
        {
            var range = _owner.Selection;
            // Guards the Select call against being reported back as a view selection change.
            _updating = true;
            Selection.Select(PointerAt(range.Start.TextOffset), PointerAt(range.End.TextOffset));
            _updating = false;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Skips the view's own changes, and any change before a Rebuild has made pieces.
            if (_updating || _pieces.Count == 0) return;
            int start = OffsetOf(Selection.Start), end = OffsetOf(Selection.End);
            // end is raised to at least start, so the owner never gets a negative length.
            _owner.OnViewSelectionChanged(start, Math.Max(start, end));
        }

        public void ScrollTo(int offset)
        {
            var position = PointerAt(offset);
            // Lays out the rebuilt document first, so the character rectangle is current.
            UpdateLayout();
            var rect = position.GetCharacterRect(LogicalDirection.Forward);
            // With no rectangle, the element holding the position is brought into view instead.
            if (rect.IsEmpty)
            {
                (position.Parent as FrameworkContentElement)?.BringIntoView();
                return;
            }
            // When the character lies outside the viewport, it is scrolled to mid-height. At
            // offset 100 with Top 900 and a viewport height of 400, the new offset is 100 + 900 −
            // 200 = 800.
            if (rect.Top < 0 || rect.Bottom > ViewportHeight) ScrollToVerticalOffset(VerticalOffset + rect.Top - ViewportHeight / 2);
            if (rect.Left < 0 || rect.Right > ViewportWidth) ScrollToHorizontalOffset(HorizontalOffset + rect.Left - ViewportWidth / 2);
        }

        #endregion
    }
}
