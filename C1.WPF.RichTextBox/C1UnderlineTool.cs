using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that adjusts a selection to be underlined.
	/// </summary>
	public class C1UnderlineTool : C1ToggleButtonTool<C1TextDecorationCollection>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1UnderlineTool" /> class.
		/// </summary>
		public C1UnderlineTool()
		{
			DefaultStyleKey = typeof (C1UnderlineTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Font_Underline);
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="value">The value.</param>
		protected override void SetValue(C1TextRange range, C1TextDecorationCollection value)
		{
			// Replaces the whole decoration collection, so setting underline also drops other
			// decorations on the range.
			range.TextDecorations = value;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <returns></returns>
		protected override C1TextDecorationCollection GetValue(C1TextRange range)
		{
			return range.TextDecorations;
		}

		/// <summary>
		/// Gets the value when the toggle button is checked.
		/// </summary>
		/// <value>The value.</value>
		protected override C1TextDecorationCollection CheckedValue
		{
			get { return C1TextDecorations.Underline; }
		}

		/// <summary>
		/// Gets the value when the toggle button is unchecked.
		/// </summary>
		/// <value>The value.</value>
		protected override C1TextDecorationCollection UnCheckedValue
		{
			// Unchecking sets null, which clears every decoration on the range, not only the
			// underline.
			get { return null; }
		}
	}
}
