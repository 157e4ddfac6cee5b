using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Left justifies the selected block.
  /// </summary>
  public class C1LeftAlignTool : C1ToggleButtonTool<C1TextAlignment?> {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1LeftAlignTool"/> class.
    /// </summary>
    public C1LeftAlignTool() {
      // The style key is set per type so this button picks up its own template rather than the
      // base toggle template.
      DefaultStyleKey = typeof(C1LeftAlignTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_AlignTextLeft);
    }

    ///<inheritdoc/>
    protected override void SetValue(C1TextRange range, C1TextAlignment? value) {
      // A null value is passed through to the range unchanged, so the range receives no alignment
      // rather than a default one.
      range.TextAlignment = value;
    }

    ///<inheritdoc/>
    protected override C1TextAlignment? GetValue(C1TextRange range) {
      return range.TextAlignment;
    }

    ///<inheritdoc/>
    protected override C1TextAlignment? CheckedValue { get { return C1.WPF.RichTextBox.Documents.C1TextAlignment.Left; } }

    ///<inheritdoc/>
    protected override C1TextAlignment? UnCheckedValue { get { return C1.WPF.RichTextBox.Documents.C1TextAlignment.Left; } }
  }
}
