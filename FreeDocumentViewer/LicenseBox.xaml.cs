/*
 * Shows one license as plain text in a modal window owned by the caller and titled with the given
 * title; the button closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace FreeDocumentViewer
{
    public partial class LicenseBox : Window
    {
        public LicenseBox(Window owner, string title, string content)
        {
            
            Owner = owner;
            InitializeComponent();
            Title = title;
            c1RichTextBox1.Text = content;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
         
            Close();

        }

    }
}
