/*
 * Toggle button for italic text: checked writes Italic to the range's FontStyle, unchecked writes
 * Normal, and GetValue returns the range's current FontStyle, which is nullable.
 */
using C1.WPF.RichTextBox.Documents;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.RichTextBox
{
    public class C1ItalicTool : C1ToggleButtonTool<FontStyle?>
    {
        public C1ItalicTool()
        {
            DefaultStyleKey = typeof(C1ItalicTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_Italic);
        }

        protected override void SetValue(C1TextRange range, FontStyle? value)
        {
            range.FontStyle = value;
        }

        protected override FontStyle? GetValue(C1TextRange range)
        {
            return range.FontStyle;
        }

        protected override FontStyle? CheckedValue
        {
            get
            {
                return FontStyles.Italic;
            }
        }

        protected override FontStyle? UnCheckedValue
        {
            get
            {
                return FontStyles.Normal;
            }
        }
    }
}
