using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that allows setting a highlight color for text.
	/// </summary>
	public class C1TextHighlightTool : C1ColorTool
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1TextHighlightTool" /> class.
		/// </summary>
		public C1TextHighlightTool()
		{
			DefaultStyleKey = typeof (C1TextHighlightTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Font_TextHighlightColor);
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="brush">The brush.</param>
		protected override void SetValue(C1TextRange range, Brush brush)
		{
			// The highlight is the inline background, so it covers only the text runs, not the
			// whole paragraph.
			range.InlineBackground = brush;
		}
	}
}
