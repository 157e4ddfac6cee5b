/*
 * Toggle tool for paragraph alignment that reads and writes TextAlignment on a range. Center is
 * the checked value and Left the unchecked one. The constructor sets only the default style and
 * the tooltip.
 */
using System.Windows;
using System.Windows.Controls;

using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;
using System.Windows.Controls.Primitives;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Center align tool.
	/// </summary>
	public class C1CenterAlignTool : C1ToggleButtonTool<C1TextAlignment?>
    {
        public C1CenterAlignTool()
        {
            DefaultStyleKey = typeof(C1CenterAlignTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Paragraph_AlignTextCenter);
        }

        protected override void SetValue(C1TextRange range, C1TextAlignment? value)
        {
            range.TextAlignment = value;
        }

        protected override C1TextAlignment? GetValue(C1TextRange range)
        {
            return range.TextAlignment;
        }

        protected override C1TextAlignment? CheckedValue { get { return C1TextAlignment.Center; } }

        /// <summary>
        /// The unchecked value is Left, an explicit alignment, rather than null.
        /// </summary>
        protected override C1TextAlignment? UnCheckedValue { get { return C1TextAlignment.Left; } }
    }
}
