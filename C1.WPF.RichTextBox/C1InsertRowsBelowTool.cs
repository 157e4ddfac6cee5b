using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents the tool that inserts rows below the current selection.
	/// </summary>
	public class C1InsertRowsBelowTool : C1ButtonTool, IUpdateableTool
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1InsertRowsBelowTool"/> class.
		/// </summary>
		public C1InsertRowsBelowTool()
		{
			DefaultStyleKey = typeof(C1InsertRowsBelowTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_InsertRowsBelow);

			// TrimRuns is left false so the insert runs on the range exactly as selected, without
			// trimming its runs first.
			TrimRuns = false;
		}

		/// <summary>
		/// Updates the <see cref="C1ButtonTool.IsEnabled"/> property of this tool based on the <see cref="C1ButtonTool.RichTextBox"/>
		/// editing state.
		/// </summary>
		public void Update()
		{
			// The button is enabled only while the selection allows inserting rows or columns, so
			// Do is never reached from a disabled button.
			IsEnabled = RichTextBox.Selection.CanInsertColumnsOrRows();
		}

		/// <summary>
		/// Performs the insert operation.
		/// </summary>
		/// <param name="range">The range to insert to.</param>
		protected override void Do(C1TextRange range)
		{
			// New rows go below the rows the range touches; which table and how many rows is
			// decided by the range.
			range.InsertRowsBelow();
		}
	}
}
