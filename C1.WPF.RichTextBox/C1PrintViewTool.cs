using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Changes the view mode of the rich text box to a print view.
  /// </summary>
	public class C1PrintViewTool : C1ToggleButtonTool<TextViewMode?> {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1PrintViewTool"/> class.
    /// </summary>
    public C1PrintViewTool() {
      DefaultStyleKey = typeof(C1PrintViewTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.View_PrintLayout);
    }

    ///<inheritdoc/>
    protected override void SetValue(C1TextRange range, TextViewMode? value) {
      // A null value would throw here; the checked and unchecked values are never null.
      RichTextBox.ViewMode = value.Value;
    }

    ///<inheritdoc/>
    protected override TextViewMode? GetValue(C1TextRange range) {
      // Reads the view mode from the editor, not the range, so this state is the same for every
      // selection.
      return RichTextBox.ViewMode;
    }

    ///<inheritdoc/>
    protected override TextViewMode? CheckedValue { get { return TextViewMode.Print;  } }

    ///<inheritdoc/>
    protected override TextViewMode? UnCheckedValue { get { return TextViewMode.Draft; } }
  }
}
