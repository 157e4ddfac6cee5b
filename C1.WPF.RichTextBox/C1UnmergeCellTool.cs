using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents the tool that splits the cell merged via <see cref="C1MergeCellsTool"/>.
	/// </summary>
	public class C1UnmergeCellTool : C1ButtonTool, IUpdateableTool
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1UnmergeCellTool"/> class.
		/// </summary>
		public C1UnmergeCellTool()
		{
			DefaultStyleKey = typeof(C1UnmergeCellTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_UnmergeCell);

			// TrimRuns stays false so the split uses the range exactly as selected.
			TrimRuns = false;
		}

		/// <summary>
		/// Updates the <see cref="C1ButtonTool.IsEnabled"/> property of this tool based on the <see cref="C1ButtonTool.RichTextBox"/>
		/// editing state.
		/// </summary>
		public void Update()
		{
			// Enabled only when the selection sits on a cell that can be split.
			IsEnabled = RichTextBox.Selection.CanUnmergeCell();
		}

		/// <summary>
		/// Splits the cell to components.
		/// </summary>
		/// <param name="range">The range.</param>
		protected override void Do(C1TextRange range)
		{
			// Splits the merged cell back into its component cells.
			range.UnmergeCell();
		}
	}
}
