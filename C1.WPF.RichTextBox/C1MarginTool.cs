using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Changes the margin of the selected paragraph(s) to the specified value.
  /// </summary>
  public class C1MarginTool : C1ThicknessTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1MarginTool"/> class.
    /// </summary>
    public C1MarginTool() {
      // Each thickness tool sets its own style key, so the margin and padding tools can be styled
      // separately.
      DefaultStyleKey = typeof(C1MarginTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_Margin);
    }

    /// <inheritdoc/>
    protected override Thickness GetValue(C1TextRange range) {
      // Only the margin is read and written here, so padding and colour are not affected.
      return range.Margin;
    }

    /// <inheritdoc/>
    protected override void SetValue(C1TextRange range, Thickness value) {
      range.Margin = value;
    }
  }
}
