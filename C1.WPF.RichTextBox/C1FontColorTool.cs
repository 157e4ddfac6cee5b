/*
 * Color picker tool that applies the chosen brush as the foreground of the current range, with
 * picking and display handled by the C1ColorTool base.
 */
using System.Windows.Controls;
using System.Windows.Media;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    public class C1FontColorTool : C1ColorTool
    {
        public C1FontColorTool()
        {
            DefaultStyleKey = typeof(C1FontColorTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_FontColor);
        }

        protected override void SetValue(C1TextRange range, Brush brush)
        {
            range.Foreground = brush;
        }
    }
}
