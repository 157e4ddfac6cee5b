/*
 * Toolbar button that cuts the editor's current selection to the clipboard; the range passed to Do
 * is ignored, and the bound RichTextBox cuts its own selection.
 */
using System.Windows.Controls;

namespace C1.WPF.RichTextBox
{
    public class C1CutTool : C1ButtonTool
    {
        public C1CutTool()
        {
            DefaultStyleKey = typeof(C1CutTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_Cut);
        }

        protected override void Do(C1.WPF.RichTextBox.Documents.C1TextRange range)
        {
            RichTextBox.ClipboardCut();
        }
    }
}
