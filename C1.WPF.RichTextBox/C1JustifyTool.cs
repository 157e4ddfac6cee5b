/*
 * Toggle button for justified paragraphs: checked sets the range's TextAlignment to Justify,
 * unchecked sets it to Left, and GetValue returns the current nullable alignment. Unchecking
 * always gives Left, whatever alignment the text had before it was justified.
 */
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    public class C1JustifyTool : C1ToggleButtonTool<C1TextAlignment?>
    {
        public C1JustifyTool()
        {
            DefaultStyleKey = typeof(C1JustifyTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Paragraph_Justify);
        }

        protected override void SetValue(C1TextRange range, C1TextAlignment? value)
        {
            range.TextAlignment = value;
        }

        protected override C1TextAlignment? GetValue(C1TextRange range)
        {
            return range.TextAlignment;
        }

        protected override C1TextAlignment? CheckedValue
        {
            get
            {
                return C1TextAlignment.Justify;
            }
        }

        protected override C1TextAlignment? UnCheckedValue
        {
            get
            {
                return C1TextAlignment.Left;
            }
        }
    }
}
