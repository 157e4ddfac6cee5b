using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Pastes clipboard contents, replacing the existing selection.
  /// </summary>
  public class C1PasteTool : C1ButtonTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1PasteTool"/> class.
    /// </summary>
    public C1PasteTool() {
      DefaultStyleKey = typeof(C1PasteTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_Paste);
    }

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
      // The range argument is ignored; the paste targets the editor's own current selection.
      RichTextBox.ClipboardPaste();
    }
  }

  /// <summary>
  /// Pastes clipboard contents, replacing the existing selection.
  /// </summary>
  public class C1PasteLargeTool : C1PasteTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1PasteLargeTool"/> class.
    /// </summary>
    public C1PasteLargeTool() {
      // Only the style key differs, so the large button pastes exactly as the small one does.
      DefaultStyleKey = typeof(C1PasteLargeTool);
    }
  }
}
