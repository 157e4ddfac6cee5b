using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that allows adjusting text wrapping.
	/// </summary>
	public class C1TextWrappingTool : C1ToggleButtonTool<TextWrapping>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1TextWrappingTool" /> class.
		/// </summary>
		public C1TextWrappingTool()
		{
			DefaultStyleKey = typeof(C1TextWrappingTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_TextWrapping);
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="value">The value.</param>
		protected override void SetValue(C1TextRange range, TextWrapping value)
		{
			// Wrapping is a setting of the whole box, so the range is ignored and the change
			// affects the entire document.
			RichTextBox.TextWrapping = value;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <returns></returns>
		protected override TextWrapping GetValue(C1TextRange range)
		{
			// Read from the box, not the range, so the toggle shows the same state wherever the
			// caret is.
			return RichTextBox.TextWrapping;
		}

		/// <summary>
		/// Gets the value when the toggle button is checked.
		/// </summary>
		/// <value>The value.</value>
		protected override TextWrapping CheckedValue
		{
			// Checked means Wrap and unchecked means NoWrap; the button shows checked only for
			// Wrap.
			get { return TextWrapping.Wrap; }
		}

		/// <summary>
		/// Gets the value when the toggle button is unchecked.
		/// </summary>
		/// <value>The value.</value>
		protected override TextWrapping UnCheckedValue
		{
			get { return TextWrapping.NoWrap; }
		}
	}
}
