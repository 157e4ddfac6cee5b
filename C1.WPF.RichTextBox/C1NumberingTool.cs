using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Numbers a selected list of items.
  /// </summary>
	public class C1NumberingTool : C1ListTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1NumberingTool"/> class.
    /// </summary>
    public C1NumberingTool() {
      // Setting a decimal marker is what makes this a numbering tool and not a bullet list.
      DefaultStyleKey = typeof(C1NumberingTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_Numbering);
			MarkerStyle = TextMarkerStyle.Decimal;
    }
	}
}
