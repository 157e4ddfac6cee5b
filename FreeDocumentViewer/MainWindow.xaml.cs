/*
 * Chooses a viewer control for a file by its extension and puts it in ViewerHost. At start the
 * constructor shows the file in the App's FileName, and the Open command shows one picked in a
 * dialog filtered by filetypes. Both go through ShowFile, which writes the file back to FileName
 * first, so FileName tracks the last file asked for, even one that cannot be shown.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace FreeDocumentViewer
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ShowFile(((App)Application.Current).FileName);
        }

        /// <summary>Shows the file in the viewer for its extension and names it in the title.</summary>
        private void ShowFile(string file)
        {
            ((App)Application.Current).FileName = file;
            // The extension without its dot, lowercased, so "Report.PDF" gives "pdf"; an empty
            // name skips Path.GetExtension.
            string ext = string.IsNullOrEmpty(file) ? "" : Path.GetExtension(file).TrimStart('.').ToLower();
            if (string.IsNullOrEmpty(file) || !filetypes.isRecognized(ext))
            {
                ViewerHost.Content = new emptyviewercontrol();
                Title = "FreeDocumentViewer";
                return;
            }
            // Any recognized extension not listed below opens as plain text.
            switch (ext)
            {
                case "pdf":
                    ViewerHost.Content = new pdfviewercontrol(file);
                    break;
                case "rtf":
                    ViewerHost.Content = new textviewercontrol(file, true);
                    break;
                case "docx":
                    ViewerHost.Content = new textviewercontrol(file, false, true);
                    break;
                case "xls":
                case "xlsx":
                    ViewerHost.Content = new excelviewercontrol(file);
                    break;
                default:
                    ViewerHost.Content = new textviewercontrol(file, false);
                    break;
            }
            // The title is the file name, the filetypes description of the extension and the
            // program name, joined by " - ".
            Title = Path.GetFileName(file) + " - " + filetypes.getFileDescription(ext) + " - FreeDocumentViewer";
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = filetypes.getFullFilter();
            if (dialog.ShowDialog(this) == true)
                ShowFile(dialog.FileName);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutBox(this).ShowDialog();
        }
    }
}
