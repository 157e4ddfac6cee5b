using System.Linq;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that sets the top alignment in a table cell.
	/// </summary>
	public class C1TopAlignTool : C1ToggleButtonTool<C1VerticalAlignment?>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1TopAlignTool"/> class.
		/// </summary>
		public C1TopAlignTool()
		{
			DefaultStyleKey = typeof(C1TopAlignTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_TopAlign);
		}

		/// <summary>
		/// Updates this tool.
		/// </summary>
		public override void Update()
		{
			// The base Update runs first to refresh the toggle state, then IsEnabled is set from
			// the selection.
			base.Update();
			// Enabled only when some edit range covers at least one table cell; with no box the
			// tool is disabled.
			IsEnabled = RichTextBox != null && RichTextBox.Selection.EditRanges.Any(r => r.Cells.Any());
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="value">The value.</param>
		protected override void SetValue(C1TextRange range, C1VerticalAlignment? value)
		{
			// Null is passed on as is; the range decides what clearing the alignment means.
			range.VerticalAlignment = value;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <returns></returns>
		protected override C1VerticalAlignment? GetValue(C1TextRange range)
		{
			return range.VerticalAlignment;
		}

		/// <summary>
		/// Gets the value when the toggle button is checked.
		/// </summary>
		/// <value>The value.</value>
		protected override C1VerticalAlignment? CheckedValue
		{
			// Checking the button sets Top; the check state comes from comparing the current value
			// with this value.
			get { return C1VerticalAlignment.Top; }
		}

		/// <summary>
		/// Gets the value when the toggle button is unchecked.
		/// </summary>
		/// <value>The value.</value>
		protected override C1VerticalAlignment? UnCheckedValue
		{
			// Unchecking sets Baseline rather than null, so the cells keep an explicit alignment.
			get { return C1VerticalAlignment.Baseline; }
		}
	}
}
