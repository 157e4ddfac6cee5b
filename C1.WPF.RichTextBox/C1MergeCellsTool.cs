using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents the tool that merges selected cells.
	/// </summary>
	public class C1MergeCellsTool : C1ButtonTool, IUpdateableTool
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1MergeCellsTool"/> class.
		/// </summary>
		public C1MergeCellsTool()
		{
			DefaultStyleKey = typeof(C1MergeCellsTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_MergeCells);

			// TrimRuns stays false so the merge gets the range as selected, cell boundaries
			// included.
			TrimRuns = false;
		}

		/// <summary>
		/// Updates the <see cref="C1ButtonTool.IsEnabled"/> property of this tool based on the <see cref="C1ButtonTool.RichTextBox"/>
		/// editing state.
		/// </summary>
		public void Update()
		{
			IsEnabled = RichTextBox.Selection.CanMergeCells();
		}

		/// <summary>
		/// Merges the cells in the specified range.
		/// </summary>
		/// <param name="range">The range.</param>
		protected override void Do(C1TextRange range)
		{
			// MergeCells returns the resulting cell, or null when nothing was merged.
			var cell = range.MergeCells();

			if (cell != null)
			{
				// Selects the merged cell's content so the user sees the merge result; on null the
				// selection is left as it was.
				RichTextBox.Selection = cell.ContentRange;
			}
		}
	}
}
