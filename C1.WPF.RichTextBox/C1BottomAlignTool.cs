using C1.WPF.RichTextBox.Documents;
using System.Linq;
using static C1.WPF.RichTextBox.C1RichTextTool;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Bottom aligns or top aligns the cell(s) containing the selection.
  /// </summary>
  public class C1BottomAlignTool : C1ToggleButtonTool<C1VerticalAlignment?> {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1BottomAlignTool"/> class.
    /// </summary>
    public C1BottomAlignTool() {
			DefaultStyleKey = typeof(C1BottomAlignTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_BottomAlign);
    }

    /// <inheritdoc />
    public override void Update() {
      // The base update runs first, then IsEnabled is set afterwards, so the enabled state from
      // this rule wins.
      base.Update();
      // The button is enabled only when some edit range touches at least one table cell; with no
      // editor it is disabled.
      IsEnabled = RichTextBox != null && RichTextBox.Selection.EditRanges.Any(r => r.Cells.Any());
    }

    ///<inheritdoc/>
    protected override void SetValue(C1TextRange range, C1VerticalAlignment? value) {
      // Vertical alignment applies to the cells in the range, not to inline text.
      range.VerticalAlignment = value;
    }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? GetValue(C1TextRange range) {
      return range.VerticalAlignment;
    }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? CheckedValue { get { return C1VerticalAlignment.Bottom; } }

    ///<inheritdoc/>
    protected override C1VerticalAlignment? UnCheckedValue { get { return C1VerticalAlignment.Top; } }
  }
}
