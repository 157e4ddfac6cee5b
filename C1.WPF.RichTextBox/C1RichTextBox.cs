// The rich text box: a document model (C1Document) with its selection, history, view settings,
// clipboard and format painter. What it shows is drawn by C1RichTextBoxView (C1RichTextBoxView.cs),
// a plain stand-in for the editor's renderer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.SpellChecker;

namespace C1.WPF.RichTextBox
{
    public class C1RichTextBox : Control, ISpellCheckableControl
    {
        private readonly C1RichTextBoxView _view;
        private C1Document _document;
        private DocumentHistory _history;
        private C1TextRange _selection;
        private C1Run _format;
        private bool _refreshPending, _textChanged;

        public C1RichTextBox()
        {
            _view = new C1RichTextBoxView(this);
            AddVisualChild(_view);
            var painters = new ObservableCollection<object>();
            painters.CollectionChanged += (s, e) => Refresh(false);
            Painters = painters;
            Document = new C1Document();
        }

        #region document, text and selection

        public C1Document Document
        {
            get { return _document; }
            set
            {
                if (_document != null) _document.ContentChanged -= OnContentChanged;
                _document = value;
                _document.ContentChanged += OnContentChanged;
                _history = new DocumentHistory(_document);
                _selection = new C1TextRange(_document, 0, 0);
                Refresh(false);
                DocumentChanged?.Invoke(this, EventArgs.Empty);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The document's text: its paragraphs joined by "\n"; text offsets index it.</summary>
        public string Text
        {
            get { return _document.Text; }
            set { Document = C1Document.FromText(value); }
        }

        /// <summary>Sets the document from HTML.</summary>
        public string Html
        {
            set { Document = new HtmlFilter().ConvertToDocument(value); }
        }

        public C1TextRange Selection
        {
            get { return _selection; }
            set
            {
                _selection = value;
                if (!_refreshPending) _view.ShowSelection();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Select(int start, int length)
        {
            Selection = new C1TextRange(_document, start, length);
        }

        public void ScrollIntoView(C1TextPointer position)
        {
            UpdateView();
            _view.ScrollTo(position.TextOffset);
        }

        public DocumentHistory DocumentHistory
        {
            get { return _history; }
        }

        // The view's selection, made with the mouse or keys, becomes the box's.
        internal void OnViewSelectionChanged(int start, int end)
        {
            if (_selection.Start.TextOffset == start && _selection.End.TextOffset == end) return;
            _selection = new C1TextRange(_document, start, end - start);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnViewMouseSelectionCompleted()
        {
            MouseSelectionCompleted?.Invoke(this, EventArgs.Empty);
        }

        internal void OnHyperlinkClick(C1Hyperlink hyperlink)
        {
            if (NavigationMode == NavigationMode.Always || (Keyboard.Modifiers & ModifierKeys.Control) != 0)
                RequestNavigate?.Invoke(this, new RequestNavigateEventArgs(hyperlink));
        }

        private void OnContentChanged(object sender, EventArgs e)
        {
            Refresh(true);
        }

        // Rebuilds the view once the current change is over, then reports the text change.
        private void Refresh(bool textChanged)
        {
            _textChanged |= textChanged;
            if (_refreshPending) return;
            _refreshPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                UpdateView();
                if (_textChanged)
                {
                    _textChanged = false;
                    TextChanged?.Invoke(this, new C1TextChangedEventArgs());
                }
            }));
        }

        private void UpdateView()
        {
            if (!_refreshPending) return;
            _refreshPending = false;
            _view.Rebuild();
        }

        #endregion

        #region view settings

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(C1RichTextBox), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(TextViewMode), typeof(C1RichTextBox),
                new PropertyMetadata(TextViewMode.Draft, OnViewModeChanged));

        public TextViewMode ViewMode
        {
            get { return (TextViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        private static void OnViewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (C1RichTextBox)d;
            box.Refresh(false);
            box.ViewModeChanged?.Invoke(box, new PropertyChangedEventArgs<TextViewMode>((TextViewMode)e.OldValue, (TextViewMode)e.NewValue));
        }

        /// <summary>The zoom factor: 1 shows the document at its size.</summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(C1RichTextBox),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewChanged));

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(C1RichTextBox),
                new PropertyMetadata(TextWrapping.Wrap, OnViewChanged));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((C1RichTextBox)d).Refresh(false);
        }

        /// <summary>When a hyperlink click raises RequestNavigate; by default only with Ctrl held.</summary>
        public NavigationMode NavigationMode { get; set; }

        public C1SpellChecker SpellChecker { get; set; }

        /// <summary>The painters that draw over the document (the gridlines painter shows table gridlines).</summary>
        public IList<object> Painters { get; private set; }

        #endregion

        #region clipboard and format painter

        /// <summary>Copies the selection to the clipboard as plain text and as RTF.</summary>
        public void ClipboardCopy()
        {
            var text = _selection.Text;
            if (text.Length == 0) return;
            var data = new DataObject();
            data.SetText(text.Replace("\n", Environment.NewLine));
            var rtf = SelectionRtf(text);
            if (rtf != null) data.SetData(DataFormats.Rtf, rtf);
            Clipboard.SetDataObject(data, true);
        }

        public void ClipboardCut()
        {
            if (IsReadOnly) return;
            ClipboardCopy();
            using (new DocumentHistoryGroup(_history))
            {
                _selection.Delete();
            }
            Select(_selection.Start.TextOffset, 0);
        }

        /// <summary>Replaces the selection with the clipboard's RTF, or else its text.</summary>
        public void ClipboardPaste()
        {
            if (IsReadOnly) return;
            var rtf = Clipboard.ContainsData(DataFormats.Rtf) ? Clipboard.GetData(DataFormats.Rtf) as string : null;
            var text = Clipboard.ContainsText() ? Clipboard.GetText() : null;
            if (rtf == null && text == null) return;
            int pos;
            using (new DocumentHistoryGroup(_history))
            {
                _selection.Delete();
                pos = _selection.Start.TextOffset;
                if (rtf != null)
                {
                    pos = Insert(new RtfFilter().ConvertToDocument(rtf), pos);
                }
                else
                {
                    var range = new C1TextRange(_document, pos, 0);
                    range.Text = text;
                    pos = range.End.TextOffset;
                }
            }
            Select(pos, 0);
        }

        // The selection as RTF: the document goes through RTF into a copy, the copy is cut down to
        // the selection and written out; null when the copy's text does not match the selection.
        private string SelectionRtf(string text)
        {
            var filter = new RtfFilter();
            var copy = filter.ConvertToDocument(filter.ConvertFromDocument(_document));
            int start = _selection.Start.TextOffset, end = start + text.Length;
            int length = copy.ContentEnd.TextOffset;
            if (end > length) return null;
            new C1TextRange(copy, end, length - end).Delete();
            new C1TextRange(copy, 0, start).Delete();
            return copy.Text == text ? filter.ConvertFromDocument(copy) : null;
        }

        // Inserts the paragraphs of a document at an offset, the first one's inlines into the
        // paragraph there and each next one after a paragraph break; returns the offset after them.
        private int Insert(C1Document source, int pos)
        {
            bool first = true;
            foreach (var paragraph in TextMap.Paragraphs(source).ToList())
            {
                if (!first)
                {
                    new C1TextRange(_document, pos, 0).Text = "\n";
                    pos++;
                }
                first = false;
                foreach (var inline in paragraph.Inlines.ToList())
                {
                    new C1TextPointer(_document, pos).InsertInline(inline);
                    pos += TextMap.LengthOf(inline);
                }
            }
            return pos;
        }

        /// <summary>Keeps the character format at the selection's start for FormatPaste.</summary>
        public void FormatCopy()
        {
            int start = _selection.Start.TextOffset;
            var run = _selection.Runs.FirstOrDefault()
                ?? new C1TextRange(_document, Math.Max(0, start - 1), 1).Runs.FirstOrDefault();
            if (run == null) return;
            _format = new C1Run
            {
                FontFamily = run.FontFamily,
                FontSize = run.FontSize,
                FontWeight = run.FontWeight,
                FontStyle = run.FontStyle,
                TextDecorations = run.TextDecorations,
                Foreground = run.Foreground,
                Background = run.Background,
                InlineAlignment = run.InlineAlignment
            };
        }

        /// <summary>Gives the selection's runs the format kept by FormatCopy.</summary>
        public void FormatPaste()
        {
            if (_format == null || IsReadOnly) return;
            _selection.TrimRuns();
            foreach (var run in _selection.Runs)
            {
                run.FontFamily = _format.FontFamily;
                run.FontSize = _format.FontSize;
                run.FontWeight = _format.FontWeight;
                run.FontStyle = _format.FontStyle;
                run.TextDecorations = _format.TextDecorations;
                run.Foreground = _format.Foreground;
                run.Background = _format.Background;
                run.InlineAlignment = _format.InlineAlignment;
            }
        }

        #endregion

        #region events

        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        public event EventHandler SelectionChanged;

        public event EventHandler DocumentChanged;

        public event EventHandler<PropertyChangedEventArgs<TextViewMode>> ViewModeChanged;

        /// <summary>Raised when the mouse button is released after selecting.</summary>
        public event EventHandler MouseSelectionCompleted;

        /// <summary>Raised when a hyperlink is clicked (see <see cref="NavigationMode"/>).</summary>
        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;

        #endregion

        #region hosting the view

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _view;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _view.Measure(constraint);
            return _view.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _view.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        // Focus given to the box (the tools refocus it after each action) goes on to the view.
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) _view.Focus();
        }

        // The view opens the box's context menu, not the default one of a WPF text box.
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContextMenuProperty) _view.ContextMenu = ContextMenu;
        }

        #endregion
    }
}
