using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.SpellChecker;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Spell checks the selected text or the whole document.
  /// </summary>
  public class C1SpellCheckTool : C1ButtonTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1SpellCheckTool"/> class.
    /// </summary>
    public C1SpellCheckTool() {
      // The spell checker is bound by name from the data context, which Initialize sets to the
      // toolbar's context.
      SetBinding(SpellCheckerProperty, new Binding("SpellChecker"));
      DefaultStyleKey = typeof(C1SpellCheckTool);
      ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_SpellCheck);
    }

    /// <summary>
    /// Gets or sets the spell-checker.
    /// </summary>
    public C1SpellChecker SpellChecker {
      get { return (C1SpellChecker)GetValue(SpellCheckerProperty); }
      set { SetValue(SpellCheckerProperty, value); }
    }
    /// <summary>
    /// Identifies the <see cref="SpellChecker"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SpellCheckerProperty = DependencyProperty.Register("SpellChecker", typeof(C1SpellChecker), typeof(C1SpellCheckTool), new PropertyMetadata(null));

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
      // With no spell checker on the tool or on the editor, an error message is shown instead of
      // checking.
      if (SpellChecker == null && RichTextBox.SpellChecker == null) {
        C1MessageBox.Show(C1_Silverlight_RichTextBox_Toolbar.Tools_SpellCheck_NotConfigured, "", C1.WPF.C1MessageBoxIcon.Error);
        return;
      }
      // The tool's own spell checker wins over the editor's when both are set.
      var spellChecker = SpellChecker ?? RichTextBox.SpellChecker;
      CheckControlCompletedEventHandler handler = null;
      // The handler removes itself on the first completion, so later checks do not stack messages
      // from earlier runs.
      handler = (s, e) => {
        spellChecker.CheckControlCompleted -= handler;
        // A message appears only when no errors were found; when errors exist nothing more is
        // shown here.
        if (e.ErrorCount == 0) {
          C1MessageBox.Show(C1_Silverlight_RichTextBox_Toolbar.Tools_SpellCheck_NoErrors);
        }
      };
      spellChecker.CheckControlCompleted += handler;
      // The check runs on the whole editor asynchronously; the selected range is not passed in.
      spellChecker.CheckControlAsync(RichTextBox);
    }
  }

  /// <summary>
  /// Spell checks the selected text or the whole document.
  /// </summary>
  public class C1SpellCheckLargeTool : C1SpellCheckTool {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1SpellCheckLargeTool"/> class.
    /// </summary>
    public C1SpellCheckLargeTool() {
      // Only the style key differs from the small spell check button.
      DefaultStyleKey = typeof(C1SpellCheckLargeTool);
    }
  }
}
