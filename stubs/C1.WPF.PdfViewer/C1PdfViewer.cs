// Stand-in for the outside PDF viewer control (a renderer). It renders nothing: it reads the
// file with the PdfPig package and shows the current page's text as PdfPig extracts it.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UglyToad.PdfPig;

namespace C1.WPF.PdfViewer
{
    /// <summary>How the viewer lays out its pages.</summary>
    public enum ViewMode
    {
        OnePage,
        Continuous
    }

    public class C1PdfViewer : ContentControl
    {
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register(
            "ViewMode", typeof(ViewMode), typeof(C1PdfViewer),
            new FrameworkPropertyMetadata(ViewMode.OnePage, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((C1PdfViewer)d).ShowPage()));

        private readonly List<string> _pages = new List<string>();
        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };
        private int _pageNumber;

        public C1PdfViewer()
        {
            Content = new ScrollViewer { Content = _text };
        }

        public ViewMode ViewMode
        {
            get { return (ViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        /// <summary>The number of pages of the loaded document.</summary>
        public int PageCount
        {
            get { return _pages.Count; }
        }

        /// <summary>The current page, 1-based (0 while no document is loaded).</summary>
        public int PageNumber
        {
            get { return _pageNumber; }
        }

        /// <summary>Reads the text of every page of the file and shows the first page.</summary>
        public void LoadDocument(string file)
        {
            _pages.Clear();
            using (PdfDocument document = PdfDocument.Open(file))
            {
                foreach (var page in document.GetPages())
                    _pages.Add(page.Text);
            }
            _pageNumber = _pages.Count > 0 ? 1 : 0;
            ShowPage();
        }

        /// <summary>Makes the given 1-based page the current one.</summary>
        public void GoToPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > _pages.Count)
                return;
            _pageNumber = pageNumber;
            ShowPage();
        }

        private void ShowPage()
        {
            if (_pageNumber == 0)
                _text.Text = string.Empty;
            else if (ViewMode == ViewMode.Continuous)
                _text.Text = string.Join("\n\n", _pages.GetRange(_pageNumber - 1, _pages.Count - _pageNumber + 1));
            else
                _text.Text = _pages[_pageNumber - 1];
        }
    }
}
