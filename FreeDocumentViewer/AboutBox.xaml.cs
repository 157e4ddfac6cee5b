/*
 * Shows an about window whose rich text box renders a fixed HTML description with license links,
 * and opens a LicenseBox when one of those links is clicked. Each link's href is a bare license
 * name, which OnRequestNavigate turns into a text file under the application's Licenses folder.
 * The first non-blank line of that file becomes the license window's title.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace FreeDocumentViewer
{
    public partial class AboutBox : Window
    {
        /// <summary>
        /// HTML assigned to the rich text box. Each href is a name rather than a URL, and
        /// OnRequestNavigate resolves it to a file.
        /// </summary>
        private static String description =
            @"<p><strong>FreeDocumentViewer</strong> is a free previewer for multiple document types. While <strong>FreeDocumentViewer</strong> is not open source software, it uses several open source components, licensed under different open source licenses. Please note that <strong>ElreVex Software</strong> have made a good-faith effort to comply with the terms of the various licenses. All components are dynamically linked and provided with their original licenses. If you suspect this program violates any of its components' licenses, please contact the developers at <em>support@contact.example</em>.</p>

<p>Following is a list of open source components used in <strong>FreeDocumentViewer</strong>:</p>

<ul><li><strong>xulrunner</strong> version 1.9.1.2, The Mozilla Foundation, GNU Lesser General Public License 2.1 (LGPL) [<a href='xulrunner_License'>show license</a>]</li>

<li><strong>GeckoFX</strong> version 1.9.1.0, Skybound Software, Mozilla Public License 1.1 (MPL) [<a href='GeckoFX_License'>show license</a>]</li>

<li><strong>OpenXML Document Viewer</strong>, Microsoft Public License (Ms-PL) [<a href='OpenXMLViewer_License'>show license</a>]</li></ul>";

        public AboutBox(Window owner)
        {
            Owner = owner;
            InitializeComponent();
            DescriptionBox.Html = description;

            // Link clicks raise RequestNavigate, and the handler attached next opens the matching
            // license file.
            DescriptionBox.NavigationMode = C1.WPF.RichTextBox.NavigationMode.Always;
            DescriptionBox.RequestNavigate+=
                new EventHandler<C1.WPF.RichTextBox.RequestNavigateEventArgs>(
                OnRequestNavigate);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnRequestNavigate(object sender,
    C1.WPF.RichTextBox.RequestNavigateEventArgs e)
        {
            // The href is used as written, so 'Name_License' resolves to <base
            // directory>\Licenses\Name_License.txt below.
            string licenseName = e.Hyperlink.NavigateUri.OriginalString;

            try
            {
                
                string fulltext = File.ReadAllText(
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
                    Path.Combine("Licenses", licenseName + ".txt")));

                StringReader reader = new StringReader(fulltext);

                string title;
                // Takes the first non-blank line as the title. If the file holds only blank lines,
                // ReadLine returns null and Trim throws, which lands in the catch below just as a
                // missing file does.
                do
                {
                    title = reader.ReadLine().Trim();

                }
                    // skip past the empty lines at the start
                while (String.IsNullOrEmpty(title));
                reader.Close();

                // The license window is modal and owned by this window, and it shows the whole
                // text, leading blank lines included.
                new LicenseBox(this, title, fulltext).ShowDialog();




            }
            catch
            {
                MessageBox.Show("Cannot open license. Please find license online.");
            }
        }
    }
}
