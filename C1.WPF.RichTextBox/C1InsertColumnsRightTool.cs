using C1.WPF.RichTextBox.Documents;
using static C1.WPF.RichTextBox.C1RichTextTool;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox {
	/// <summary>
	/// Inserts a number of columns after the selected columns.
	/// </summary>
	/// <remarks>
	/// <para>The number of columns to be inserted is determined by the number rows in the selection:
	/// 1 row   =   1 column
	/// 2 rows  =   2 columns
	/// n rows  =   n columns
	/// </para>
	/// </remarks>
  public class C1InsertColumnsRightTool : C1ButtonTool, IUpdateableTool {

		///<inheritdoc/>
		public C1InsertColumnsRightTool() {
			DefaultStyleKey = typeof(C1InsertColumnsRightTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_InsertColumnsRight);
			// Turned off so the range keeps its runs when columns are inserted.
			TrimRuns = false;
		}

    #region IUpdateableTool

    /// <inheritdoc />
    public void Update() {
      // Uses the same test as the other insert tools, so all of them are enabled together.
      IsEnabled = RichTextBox.Selection.CanInsertColumnsOrRows();
    }

    #endregion

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
			// New columns go to the right of the selected ones.
			range.InsertColumnsRight();
		}
	}
}
