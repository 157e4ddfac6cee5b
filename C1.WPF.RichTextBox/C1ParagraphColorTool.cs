using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Changes the background of the paragrpah(s) in the selected text.
  /// </summary>
	public class C1ParagraphColorTool : C1ColorTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1ParagraphColorTool"/> class.
    /// </summary>
    public C1ParagraphColorTool() {
      // Only a setter is given, so the button does not reflect the paragraph colour under the
      // selection.
      DefaultStyleKey = typeof(C1ParagraphColorTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Paragraph_ParagraphColor);
    }

		///<inheritdoc />
    protected override void SetValue(C1TextRange range, Brush brush) {
      // Sets the block background, so whole paragraphs are coloured, not just the selected
      // characters.
      range.BlockBackground = brush;
    }
	}
}
