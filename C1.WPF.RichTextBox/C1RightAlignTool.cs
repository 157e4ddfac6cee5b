using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Right justifies the selected text or block.
  /// </summary>
  public class C1RightAlignTool : C1ToggleButtonTool<C1TextAlignment?> {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1RightAlignTool"/> class.
    /// </summary>
    public C1RightAlignTool() {
      DefaultStyleKey = typeof(C1RightAlignTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_AlignTextRight);
    }

    ///<inheritdoc/>
    protected override void SetValue(C1TextRange range, C1TextAlignment? value) {
      // Like the left align tool, a null value leaves the range with no alignment set.
      range.TextAlignment = value;
    }

    ///<inheritdoc/>
    protected override C1TextAlignment? GetValue(C1TextRange range) {
      return range.TextAlignment;
    }

    ///<inheritdoc/>
    protected override C1TextAlignment? CheckedValue { get { return C1.WPF.RichTextBox.Documents.C1TextAlignment.Right; } }

    ///<inheritdoc/>
    protected override C1TextAlignment? UnCheckedValue { get { return C1.WPF.RichTextBox.Documents.C1TextAlignment.Left; } }
  }
}
