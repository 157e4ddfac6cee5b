using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Inserts/removes the subscript state of the selection.
  /// </summary>
  public class C1SubscriptTool : C1ToggleButtonTool<C1VerticalAlignment?> {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1SubscriptTool"/> class.
    /// </summary>
    public C1SubscriptTool() {
      DefaultStyleKey = typeof(C1SubscriptTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Font_Subscript);
    }

    ///<inheritdoc/>
    protected override void SetValue(C1TextRange range, C1VerticalAlignment? value) {
      // Subscript and superscript share InlineAlignment, so turning one on replaces the other.
      range.InlineAlignment = value;
    }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? GetValue(C1TextRange range) {
      return range.InlineAlignment;
    }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? CheckedValue { get { return C1.WPF.RichTextBox.Documents.C1VerticalAlignment.Subscript; } }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? UnCheckedValue { get { return C1.WPF.RichTextBox.Documents.C1VerticalAlignment.Baseline; } }
  }
}
