/*
 * Hosts a PDF viewer loaded from a file path, together with a ribbon gallery for view modes and a
 * page box for jumping to a page. The gallery's selection is bound to the viewer's ViewMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using C1.WPF.PdfViewer;
using System.Windows.Controls.Ribbon;

namespace FreeDocumentViewer
{
    public partial class pdfviewercontrol : UserControl
    {
        public pdfviewercontrol(string file)
        {
            InitializeComponent();//load base UI
            c1PdfViewer1.LoadDocument(file);//Loads document based on file location
            // The gallery category lists every ViewMode value, and its selected item is bound to
            // the viewer's ViewMode property.
            ribbongalcat.ItemsSource = Enum.GetValues(typeof(ViewMode));
            Binding b = new Binding();
            b.Source = c1PdfViewer1;
            b.Path = new PropertyPath("ViewMode");
            ribbongal.SetBinding(RibbonGallery.SelectedItemProperty, b);

            c1PdfViewer1.Loaded += new System.Windows.RoutedEventHandler(this.on_loaded);
            PageBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.pagebox_on_key);
            PageBox.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.pagebox_on_keyboardfocuslost);
        }

        static public Array thesource =
                       Enum.GetValues(typeof(ViewMode));


        private void on_loaded(Object obj, EventArgs e)
        {
            c1PdfViewer1.UpdateLayout();//Redraw the document window
        }

        private void pagebox_on_key(Object obj, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Non-numeric or overflowing text resets the box to the current page and sets -1,
                // so nothing happens. Numbers outside 1..PageCount are ignored (e.g. 12 in a
                // 10-page file) and stay shown until focus leaves.
                int newpage;
                try
                {
                    newpage = Int32.Parse(PageBox.Text);
                }
                catch
                {
                    PageBox.Text = c1PdfViewer1.PageNumber.ToString();
                    newpage = -1;
                }
                if (newpage > 0 && newpage <= c1PdfViewer1.PageCount)
                {
                    c1PdfViewer1.GoToPage(newpage);
                }

            }
        }

        /// <summary>
        /// Leaving the box always puts back the current page number, discarding any entry that was
        /// not applied.
        /// </summary>
        private void pagebox_on_keyboardfocuslost(Object obj, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            PageBox.Text = c1PdfViewer1.PageNumber.ToString();
        }
    }
}
