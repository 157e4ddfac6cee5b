using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Inserts/removes the superscript state of the selection.
  /// </summary>
  public class C1SuperscriptTool : C1ToggleButtonTool<C1VerticalAlignment?> {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1SuperscriptTool"/> class.
    /// </summary>
    public C1SuperscriptTool() {
      DefaultStyleKey = typeof(C1SuperscriptTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Font_Superscript);
    }

    ///<inheritdoc/>
    protected override void SetValue(C1TextRange range, C1VerticalAlignment? value) {
      // Shares InlineAlignment with the subscript tool, so the two are mutually exclusive.
      range.InlineAlignment = value;
    }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? GetValue(C1TextRange range) {
      return range.InlineAlignment;
    }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? CheckedValue { get { return C1.WPF.RichTextBox.Documents.C1VerticalAlignment.Superscript; } }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? UnCheckedValue { get { return C1.WPF.RichTextBox.Documents.C1VerticalAlignment.Baseline; } }
  }
}
