/*
 * Shows a .docx, RTF or plain-text file in a rich text box, with a copy context menu and
 * case-insensitive find. The constructor picks the loader. A .docx goes through the Open XML SDK
 * into a C1Document. Any other file must pass utils.IsText on its first 1000 bytes; it is then
 * either converted from RTF or set as plain text in the detected encoding. The find box and the
 * Next and Previous buttons all drive SearchInTextBox, which works on the box's plain Text and
 * selects the match.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using C1.WPF.RichTextBox.Documents;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;


namespace FreeDocumentViewer
{
    public partial class textviewercontrol : UserControl
    {
        public textviewercontrol(string file, bool isrtf, bool isdocx = false)
        {
            InitializeComponent();

            // add copy handler:
            ContextMenu m = new ContextMenu();
            // Copy runs ClipboardCopy on the rich text box and is always enabled. The menu item
            // targets the box, so the command reaches this binding.
            c1RichTextBox1.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_CanExecute));
            MenuItem i = new MenuItem();
            i.Command = ApplicationCommands.Copy;
            i.CommandTarget = c1RichTextBox1;
            m.Items.Add(i);
            c1RichTextBox1.ContextMenu = m;


            // The docx path returns whether or not reading succeeded, so a failed .docx is never
            // tried as text.
            if (isdocx)
            {
                try
                {
                    c1RichTextBox1.Document = ReadDocx(file);
                }
                catch (Exception)
                {
                    MessageBox.Show("Cannot read Word document");
                }
                return;
            }

            Encoding fe;
            // A file that fails the round-trip check gets no content, only a message.
            if (utils.IsText(out fe, file, 1000))
            {
                if (isrtf)
                {
                    C1.WPF.RichTextBox.Documents.RtfFilter rtf = new C1.WPF.RichTextBox.Documents.RtfFilter();
                    c1RichTextBox1.Document = rtf.ConvertToDocument(
                     File.ReadAllText(file, fe));

                    return;
            
                }
                c1RichTextBox1.Text = File.ReadAllText(file, fe);
            }
            else
            {
                MessageBox.Show("Cannot detect encoding");
            }
        }

        /// <summary>
        /// A paragraph per paragraph of the .docx body (those in table cells too), each with a run per
        /// run holding its text and its own bold, italic and underline.
        /// </summary>
        private static C1Document ReadDocx(string file)
        {
            C1Document doc = new C1Document();
            using (WordprocessingDocument word = WordprocessingDocument.Open(file, false))
            {
                foreach (Paragraph p in word.MainDocumentPart.Document.Body.Descendants<Paragraph>())
                {
                    C1Paragraph paragraph = new C1Paragraph();
                    foreach (Run r in p.Descendants<Run>())
                    {
                        // Only the run's text elements are joined, so tabs and breaks inside the
                        // run add nothing.
                        C1Run run = new C1Run { Text = string.Concat(r.Elements<Text>().Select(t => t.Text)) };
                        RunProperties props = r.RunProperties;
                        if (props != null)
                        {
                            if (IsOn(props.Bold))
                                run.FontWeight = FontWeights.Bold;
                            if (IsOn(props.Italic))
                                run.FontStyle = FontStyles.Italic;
                            // Any underline style other than None, e.g. double, becomes a single
                            // underline.
                            if (props.Underline != null && props.Underline.Val != null && props.Underline.Val.Value != UnderlineValues.None)
                                run.TextDecorations = C1TextDecorations.Underline;
                        }
                        paragraph.Inlines.Add(run);
                    }
                    doc.Blocks.Add(paragraph);
                }
            }
            return doc;
        }

        /// <summary>An on/off property is on where it stands without a value or with a true one.</summary>
        private static bool IsOn(OnOffType value)
        {
            return value != null && (value.Val == null || value.Val.Value);
        }

        private void SearchInTextBox(C1.WPF.RichTextBox.C1RichTextBox tb, string find, bool fromstart, bool forwards)
        {
            // Picks the start offset. Forwards it is the selection end, or 0 when searching from
            // the start. Backwards it is the selection start, or the document end when searching
            // from the start.
            int startindex = 0;

            if (forwards)
            {
                if (!fromstart)
                    startindex = tb.Selection.End.TextOffset;
            }
            else
            {
                if (fromstart)
                {
                    startindex = tb.Document.ContentEnd.TextOffset;
                }
                else
                {
                    startindex = tb.Selection.Start.TextOffset;
                }
            }

            if (forwards)
            {
                // A miss after the selection wraps once by recursing from the start. That call has
                // fromstart true, so it never recurses again, and a text without the match just
                // leaves the selection as it was.
                int result = tb.Text.IndexOf(find, startindex, StringComparison.CurrentCultureIgnoreCase);
                if (result < 0)
                {
                    if (!fromstart)
                        SearchInTextBox(tb, find, true, true);
                }
                else
                {
                    tb.Select(result, find.Length);
                    tb.ScrollIntoView(tb.Selection.Start);
                }
            }
            else
            {
                // Searches only the text before startindex, so it finds the last match that ends
                // before the selection. E.g. with 'ab ab ab' and the third 'ab' selected, it
                // searches 'ab ab ' and selects offset 3.
                int result = tb.Text.Substring(0, startindex).LastIndexOf(find.ToLower(), StringComparison.CurrentCultureIgnoreCase);
                if (result < 0)
                {
                    if (!fromstart)
                        SearchInTextBox(tb, find, true, false);
                }
                else
                {
                    tb.Select(result, find.Length);
                    tb.ScrollIntoView(tb.Selection.End);
                }
            
            }
        }

        public void Copy_Executed(object sender,ExecutedRoutedEventArgs e)
        {
            ((C1.WPF.RichTextBox.C1RichTextBox)sender).ClipboardCopy();
        }

        public void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void FindBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit clears the selection and restarts the search from the top. The first match
            // of the current text is selected, or nothing if there is no match.
            c1RichTextBox1.Select(0, 0);
            if (!String.IsNullOrEmpty(FindBox.Text))
                SearchInTextBox(c1RichTextBox1, FindBox.Text, true, true);
        }

        private void FindNext_Click(object sender, RoutedEventArgs e)
        {
            // Next starts after the current selection and wraps to the top when nothing follows.
            if (!String.IsNullOrEmpty(FindBox.Text))
                SearchInTextBox(c1RichTextBox1, FindBox.Text, false, true);
        }

        private void FindPrevious_Click(object sender, RoutedEventArgs e)
        {

            if (!String.IsNullOrEmpty(FindBox.Text))
                SearchInTextBox(c1RichTextBox1, FindBox.Text, false, false);
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Copies the file the application currently has open, not the box's content.
            utils.FakeSave(((App)Application.Current).FileName);
        }
    }
}
