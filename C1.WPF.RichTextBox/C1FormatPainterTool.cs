/*
 * Toggle button that copies the formatting of the current selection when checked and pastes it
 * onto the next mouse selection, then unchecks itself. OnChecked takes the format copy and
 * subscribes to MouseSelectionCompleted. OnMouseSelection applies the paste as one undo step and
 * resets IsChecked.
 */
using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;

namespace C1.WPF.RichTextBox
{
    public class C1FormatPainterTool : C1ToolbarToggleButton
    {
        public C1FormatPainterTool()
        {
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            DefaultStyleKey = typeof(C1FormatPainterTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.FormatPainter);
            Checked += OnChecked;
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            if (RichTextBox != null)
            {
                RichTextBox.FormatCopy();
                // Removing the handler before adding it keeps one subscription even when the
                // button is checked many times.
                RichTextBox.MouseSelectionCompleted -= OnMouseSelection;
                RichTextBox.MouseSelectionCompleted += OnMouseSelection;
            }
        }

        private void OnMouseSelection(object sender, System.EventArgs e)
        {
            // Mouse selections made while unchecked leave the document unchanged; the handler
            // stays attached after a paste.
            if (RichTextBox != null && IsChecked.HasValue)
            {
                if ((bool)IsChecked)
                {
                    // Grouping the paste and focus makes a single undo revert the painted
                    // formatting.
                    using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                    {
                        RichTextBox.FormatPaste();
                        RichTextBox.Focus();
                    }
                    // Unchecking ends the paint; a later selection changes nothing until the
                    // button is checked again, which copies the format anew.
                    IsChecked = false;
                }
            }
        }

        public C1RichTextBox RichTextBox
        {
            get
            {
                return (C1RichTextBox)GetValue(RichTextBoxProperty);
            }
            set
            {
                SetValue(RichTextBoxProperty, value);
            }
        }
        public static readonly DependencyProperty RichTextBoxProperty
            = C1RichTextTool.RegisterProperty(typeof(C1FormatPainterTool));
    }
}
