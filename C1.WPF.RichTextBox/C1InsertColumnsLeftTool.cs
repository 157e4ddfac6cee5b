using C1.WPF.RichTextBox.Documents;
using static C1.WPF.RichTextBox.C1RichTextTool;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox {
	/// <summary>
	/// Inserts a number of columns before the selected columns.
	/// </summary>
	/// <remarks>
	///	<para>The number of columns to be inserted is determined by the number rows in the selection:
	/// 1 row   =   1 column
	/// 2 rows  =   2 columns
	/// n rows  =   n columns
	/// </para>
	/// </remarks>
  public class C1InsertColumnsLeftTool : C1ButtonTool, IUpdateableTool {

		///<inheritdoc/>
		public C1InsertColumnsLeftTool() {
			DefaultStyleKey = typeof(C1InsertColumnsLeftTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_InsertColumnsLeft);
			// Turned off so the range keeps its runs when columns are inserted.
			TrimRuns = false;
		}

    #region IUpdateableTool

    /// <inheritdoc />
    public void Update() {
      // Enabled only when the selection allows inserting rows or columns.
      IsEnabled = RichTextBox.Selection.CanInsertColumnsOrRows();
    }

    #endregion

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
			// The number of new columns follows the selection, as explained in the remarks.
			range.InsertColumnsLeft();
		}
	}
}
