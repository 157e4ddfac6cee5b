/*
 * Toolbar button that enlarges every run in the range's edit ranges by two units per click after
 * trimming the range, with no upper limit on the size.
 */
using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;

namespace C1.WPF.RichTextBox
{
    public class C1IncreaseFontSizeTool : C1ButtonTool
    {
        public C1IncreaseFontSizeTool()
        {
            DefaultStyleKey = typeof(C1IncreaseFontSizeTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_GrowFont);
        }

        protected override void Do(C1TextRange range)
        {
            range.TrimRuns();
            foreach (var editRange in range.EditRanges)
                foreach (var run in editRange.Runs)
                    run.FontSize += 2;
        }
    }
}
