using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Changes the padding of the selected paragraph(s) to the specified value.
  /// </summary>
  public class C1PaddingTool : C1ThicknessTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1PaddingTool"/> class.
    /// </summary>
    public C1PaddingTool() {
      // Mirrors the margin tool, but it reads and writes padding, the space inside the paragraph
      // border.
      DefaultStyleKey = typeof(C1PaddingTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_Padding);
    }

    /// <inheritdoc/>
    protected override Thickness GetValue(C1TextRange range) {
      return range.Padding;
    }

    /// <inheritdoc/>
    protected override void SetValue(C1TextRange range, Thickness value) {
      // The whole thickness is replaced, so all four sides take the given value at once.
      range.Padding = value;
    }
  }
}
