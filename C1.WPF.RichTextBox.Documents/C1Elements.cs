using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// The root of a rich text document. Its text (<see cref="C1TextRange.Text"/> over the whole
    /// document) holds the paragraphs' text joined by "\n", and every text offset indexes it.
    /// </summary>
    public class C1Document : C1TextElement
    {
        public C1Document()
        {
            Blocks = new ProxyCollection<C1Block>(this);
        }

        public ProxyCollection<C1Block> Blocks { get; }

        internal override IList Children => Blocks;

        /// <summary>The position after the last character.</summary>
        public C1TextPointer ContentEnd => new C1TextPointer(this, new TextMap(this).Length);

        /// <summary>The whole text: paragraphs joined by "\n", each image as U+FFFC.</summary>
        public string Text
        {
            get { return new TextMap(this).Text; }
        }

        /// <summary>Raised after each change of the content or formatting.</summary>
        public event EventHandler ContentChanged;

        // The history that records this document's changes, if one is attached.
        internal DocumentHistory History { get; set; }

        /// <summary>
        /// Makes a document from plain text, one paragraph a line ("\r\n", "\r" or "\n" end a line).
        /// </summary>
        public static C1Document FromText(string text)
        {
            var doc = new C1Document();
            foreach (var line in SplitLines(text ?? string.Empty))
            {
                var p = new C1Paragraph();
                p.Inlines.Add(new C1Run { Text = line });
                doc.Blocks.Add(p);
            }
            return doc;
        }

        internal static List<string> SplitLines(string text)
        {
            var lines = new List<string>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    lines.Add(text.Substring(start, i - start));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    start = i + 1;
                }
            }
            lines.Add(text.Substring(start));
            return lines;
        }

        internal void OnContentChanged(IUndoAction action)
        {
            History?.Record(action);
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A block: paragraph, list, list item, table, table row or table cell.</summary>
    public abstract class C1Block : C1TextElement
    {
        public static readonly C1StyleProperty PaddingProperty = new C1StyleProperty("Padding", false, () => new Thickness());
        public static readonly C1StyleProperty TextAlignmentProperty = new C1StyleProperty("TextAlignment", true, () => C1TextAlignment.Left);

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public C1TextAlignment TextAlignment
        {
            get { return (C1TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
    }

    public class C1Paragraph : C1Block
    {
        public C1Paragraph()
        {
            Inlines = new ProxyCollection<C1Inline>(this);
        }

        public ProxyCollection<C1Inline> Inlines { get; }

        internal override IList Children => Inlines;
    }

    /// <summary>A list; its items show markers of <see cref="MarkerStyle"/>.</summary>
    public class C1List : C1Block
    {
        public static readonly C1StyleProperty MarkerStyleProperty = new C1StyleProperty("MarkerStyle", false, () => TextMarkerStyle.Disc);

        public C1List()
        {
            ListItems = new ProxyCollection<C1ListItem>(this);
        }

        public ProxyCollection<C1ListItem> ListItems { get; }

        internal override IList Children => ListItems;

        public TextMarkerStyle MarkerStyle
        {
            get { return (TextMarkerStyle)GetValue(MarkerStyleProperty); }
            set { SetValue(MarkerStyleProperty, value); }
        }
    }

    public class C1ListItem : C1Block
    {
        public C1ListItem()
        {
            Blocks = new ProxyCollection<C1Block>(this);
        }

        public ProxyCollection<C1Block> Blocks { get; }

        internal override IList Children => Blocks;
    }

    /// <summary>
    /// A table: rows of cells, each cell spanning <see cref="C1TableCell.ColumnSpan"/> grid columns
    /// and <see cref="C1TableCell.RowSpan"/> rows; <see cref="Columns"/> holds the column widths.
    /// </summary>
    public class C1Table : C1Block
    {
        public static readonly C1StyleProperty WidthProperty = new C1StyleProperty("Width", false, () => new C1Length());

        public C1Table()
        {
            Rows = new ProxyCollection<C1TableRow>(this);
            Columns = new ProxyCollection<C1TableColumn>(this);
        }

        public ProxyCollection<C1TableRow> Rows { get; }

        public ProxyCollection<C1TableColumn> Columns { get; }

        internal override IList Children => Rows;

        internal override IList CollectionOf(C1TextElement child) => child is C1TableColumn ? (IList)Columns : Rows;

        public C1Length Width
        {
            get { return (C1Length)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    /// <summary>A column of a table; it holds the column's width, no content.</summary>
    public class C1TableColumn : C1TextElement
    {
        public C1Length Width
        {
            get { return (C1Length)GetValue(C1Table.WidthProperty); }
            set { SetValue(C1Table.WidthProperty, value); }
        }
    }

    public class C1TableRow : C1Block
    {
        public static readonly C1StyleProperty HeightProperty = new C1StyleProperty("Height", false, () => new C1Length());

        public C1TableRow()
        {
            Cells = new ProxyCollection<C1TableCell>(this);
        }

        public ProxyCollection<C1TableCell> Cells { get; }

        internal override IList Children => Cells;

        public C1Length Height
        {
            get { return (C1Length)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }

    public class C1TableCell : C1Block
    {
        public static readonly C1StyleProperty ColumnSpanProperty = new C1StyleProperty("ColumnSpan", false, () => 1);
        public static readonly C1StyleProperty RowSpanProperty = new C1StyleProperty("RowSpan", false, () => 1);
        public static readonly C1StyleProperty VerticalAlignmentProperty = new C1StyleProperty("VerticalAlignment", false, () => C1VerticalAlignment.Top);

        public C1TableCell()
        {
            Blocks = new ProxyCollection<C1Block>(this);
        }

        public ProxyCollection<C1Block> Blocks { get; }

        internal override IList Children => Blocks;

        public int ColumnSpan
        {
            get { return (int)GetValue(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }

        public int RowSpan
        {
            get { return (int)GetValue(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }

        public C1VerticalAlignment VerticalAlignment
        {
            get { return (C1VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }
    }

    /// <summary>An inline: run, span, hyperlink or embedded element.</summary>
    public abstract class C1Inline : C1TextElement
    {
    }

    /// <summary>A piece of text with one formatting.</summary>
    public class C1Run : C1Inline
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set
            {
                value = value ?? string.Empty;
                if (value == _text) return;
                var old = _text;
                _text = value;
                OnChanged(new TextChange(this, old, value));
            }
        }

        private sealed class TextChange : IUndoAction
        {
            private readonly C1Run _run;
            private readonly string _old, _new;

            public TextChange(C1Run run, string old, string value)
            {
                _run = run; _old = old; _new = value;
            }

            public void Undo() => _run.Text = _old;
            public void Redo() => _run.Text = _new;
        }
    }

    /// <summary>A group of inlines with shared formatting.</summary>
    public class C1Span : C1Inline
    {
        public C1Span()
        {
            Inlines = new ProxyCollection<C1Inline>(this);
        }

        public ProxyCollection<C1Inline> Inlines { get; }

        internal override IList Children => Inlines;

        // An empty span of the same kind and settings, used when a span is split in two.
        internal virtual C1Span CloneEmpty()
        {
            var span = new C1Span();
            span.CopyStyleFrom(this);
            return span;
        }
    }

    /// <summary>A span that links to <see cref="NavigateUri"/>.</summary>
    public class C1Hyperlink : C1Span
    {
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }

        internal override C1Span CloneEmpty()
        {
            var link = new C1Hyperlink { NavigateUri = NavigateUri, TargetName = TargetName };
            link.CopyStyleFrom(this);
            return link;
        }
    }

    /// <summary>
    /// An inline that shows <see cref="Content"/> (an image) through <see cref="ContentTemplate"/>;
    /// it takes one text offset, written as U+FFFC in the text.
    /// </summary>
    public class C1InlineUIContainer : C1Inline
    {
        public static readonly C1StyleProperty WidthProperty = C1Table.WidthProperty;
        public static readonly C1StyleProperty HeightProperty = C1TableRow.HeightProperty;

        // Held as object, so that the type loads without WPF.
        private object _contentTemplate;

        public object Content { get; set; }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)_contentTemplate; }
            set { _contentTemplate = value; }
        }

        public C1Length Width
        {
            get { return (C1Length)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public C1Length Height
        {
            get { return (C1Length)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }
}
