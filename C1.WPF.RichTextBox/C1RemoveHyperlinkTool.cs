using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
using C1.WPF.RichTextBox.Documents;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Removes a selected hyperlink to target.
  /// </summary>
	public class C1RemoveHyperlinkTool : C1ButtonTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1RemoveHyperlinkTool"/> class.
    /// </summary>
    public C1RemoveHyperlinkTool() {
      DefaultStyleKey = typeof(C1RemoveHyperlinkTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Insert_RemoveHyperlink);
    }

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
			// Each edit range is handled on its own, so a selection split into several parts loses
			// links in all of them.
			foreach(C1TextRange c in range.EditRanges) {
				c.RemoveHyperlinks();
			}
    }
	}
}
