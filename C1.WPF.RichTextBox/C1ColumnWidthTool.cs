using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
namespace C1.WPF.RichTextBox {

	/// <summary>
	/// Changes the width of selected table columns.
	/// </summary>
	public class C1ColumnWidthTool : C1LengthTool {

		///<inheritdoc/>
		public C1ColumnWidthTool() {
			// Only the style key is set; no tooltip is assigned for this tool.
			DefaultStyleKey = typeof(C1ColumnWidthTool);
		}

		///<inheritdoc/>
		protected override void SetValue(C1TextRange range, C1Length value) {
			// The setter takes a length, but the getter may return null when the selected columns
			// differ.
			range.TableColumnWidth = value;
		}

    ///<inheritdoc/>
    protected override C1Length? GetValue(C1TextRange range) {
      return range.TableColumnWidth;
    }
  }
}
