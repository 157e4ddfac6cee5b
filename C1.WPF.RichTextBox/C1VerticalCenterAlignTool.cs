using System.Linq;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that sets the center alignment in a table cell.
	/// </summary>
	public class C1VerticalCenterAlignTool : C1ToggleButtonTool<C1VerticalAlignment?>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1VerticalCenterAlignTool"/> class.
		/// </summary>
		public C1VerticalCenterAlignTool()
		{
			DefaultStyleKey = typeof(C1VerticalCenterAlignTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_VerticalCenterAlign);
		}

		/// <summary>
		/// Updates this tool.
		/// </summary>
		public override void Update()
		{
			// The base Update runs first, then IsEnabled is set from whether the selection touches
			// table cells.
			base.Update();
			// Disabled when no box is set or no edit range contains a cell.
			IsEnabled = RichTextBox != null && RichTextBox.Selection.EditRanges.Any(r => r.Cells.Any());
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="value">The value.</param>
		protected override void SetValue(C1TextRange range, C1VerticalAlignment? value)
		{
			// The value is applied to all cells covered by the range.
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
			// The checked state is reached when the range's alignment equals this value.
			get { return C1VerticalAlignment.Baseline; }
		}

		/// <summary>
		/// Gets the value when the toggle button is unchecked.
		/// </summary>
		/// <value>The value.</value>
		protected override C1VerticalAlignment? UnCheckedValue
		{
			// Unchecking writes this value to the covered cells.
			get { return C1VerticalAlignment.Top; }
		}
	}
}
