/*
 * Toolbar button that shrinks the text in the range by two units per click, trimming the range
 * first and then changing each run of each edit range.
 */
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    public class C1DecreaseFontSizeTool : C1ButtonTool
    {
        public C1DecreaseFontSizeTool()
        {
            DefaultStyleKey = typeof(C1DecreaseFontSizeTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_ShrinkFont);
        }

        protected override void Do(C1TextRange range)
        {
            range.TrimRuns();
            foreach (var editRange in range.EditRanges)
                foreach (var run in editRange.Runs)
                    if (run.FontSize > 2) run.FontSize -= 2;
        }
    }
}
