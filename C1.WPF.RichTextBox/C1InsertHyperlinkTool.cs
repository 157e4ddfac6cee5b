/*
 * Toolbar button that opens a modal hyperlink dialog prefilled with the selected text and, when
 * the dialog completes, turns text into a link to the entered address. All the work happens in
 * OnClick, so Do is empty.
 */
using System;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    public class C1InsertHyperlinkTool : C1ButtonTool
    {
        public C1InsertHyperlinkTool()
        {
            DefaultStyleKey = typeof(C1InsertHyperlinkTool);
            ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Insert_InsertHyperlink);
        }

        protected override void OnClick()
        {
            // Without a bound editor there is no selection to prefill or link, so no dialog is
            // shown.
            if (RichTextBox == null) return;

            var dialog = new C1HyperlinkDialog { Text = RichTextBox.Selection.Text };
            var window = CreateWindow(dialog, C1_Silverlight_RichTextBox_Toolbar.Insert_InsertHyperlink);
            // The completion handler closes the window first, so each early return below still
            // dismisses the dialog.
            dialog.Completed += (a, c) =>
            {
                window.Close();

                // An empty link text or address leaves the document unchanged.
                if (String.IsNullOrEmpty(dialog.Text) || String.IsNullOrEmpty(dialog.Url))
                    return;

                Uri uri = null;
                try
                {
                    uri = new Uri(dialog.Url, UriKind.Absolute);
                }
                catch (UriFormatException)
                {
                    try
                    {
                        uri = new Uri("http://" + dialog.Url, UriKind.Absolute);
                    }
                    catch (UriFormatException)
                    {
                        C1.WPF.C1MessageBox.Show(
                            String.Format(C1_Silverlight_RichTextBox_Toolbar.Insert_InsertHyperlink_InvalidURL,
                                          dialog.Url),
                            C1_Silverlight_RichTextBox_Toolbar.Insert_InsertHyperlink,
                            C1MessageBoxIcon.Warning);
                        return;
                    }
                }
                using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                {
                    // If the text was edited in the dialog, the selection is replaced by a new run
                    // with that text, which is linked and becomes the selection. Otherwise the
                    // selected text is linked in place. Either way it is one undo step.
                    if (RichTextBox.Selection.Text != dialog.Text)
                    {
                        RichTextBox.Selection.Delete();
                        var run = new C1.WPF.RichTextBox.Documents.C1Run { Text = dialog.Text };
                        RichTextBox.Selection.Start.InsertInline(run);
                        run.ContentRange.MakeHyperlink(uri);
                        RichTextBox.Selection = run.ContentRange;
                    }
                    else
                    {
                        RichTextBox.Selection.MakeHyperlink(uri);
                    }
                }
            };
            window.ShowModal();
            RichTextBox.Focus();
        }

        /// <summary>
        /// Empty because the overridden OnClick does all the work.
        /// </summary>
        protected override void Do(C1TextRange range)
        {
        }
    }
}
