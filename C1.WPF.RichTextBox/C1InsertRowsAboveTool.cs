using C1.WPF.RichTextBox.Documents;
using static C1.WPF.RichTextBox.C1RichTextTool;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox {
	/// <summary>
	/// Inserts a number of rows before the selected rows.
	/// </summary>
	/// <remarks>
	/// <para>The number of rows to be inserted is determined by the number columns in the selection:
	/// 1 column   =   1 row
	/// 2 columns  =   2 rows
	/// n columns  =   n rows
	/// </para>
	/// </remarks>
  public class C1InsertRowsAboveTool : C1ButtonTool, IUpdateableTool {

		///<inheritdoc/>
		public C1InsertRowsAboveTool() {
			DefaultStyleKey = typeof(C1InsertRowsAboveTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_InsertRowsAbove);
			// Turned off so the range keeps its runs when rows are inserted.
			TrimRuns = false;
		}

    #region IUpdateableTool

    /// <inheritdoc />
    public void Update() {
      // Shares the column test; there is no separate check for rows.
      IsEnabled = RichTextBox.Selection.CanInsertColumnsOrRows();
    }

    #endregion

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
			// New rows go above the selected ones, and their count follows the selection.
			range.InsertRowsAbove();
		}
	}
}
