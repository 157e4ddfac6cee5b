using C1.WPF.RichTextBox.Documents;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.Silverlight.RichTextBox.Resources;
namespace C1.WPF.RichTextBox {
  /// <summary>
  /// Reverses the last undo.
  /// </summary>
  public class C1RedoTool : C1ButtonTool, IUpdateableTool {
    #region private Fields

    /// <summary>
    /// The history last subscribed to is kept so the handler can be detached when the editor swaps
    /// its history.
    /// </summary>
    private DocumentHistory _documentHistory;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="C1RedoTool"/> class.
    /// </summary>
    public C1RedoTool() {
      DefaultStyleKey = typeof(C1RedoTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_Redo);
			// Turned off so that runs in the selection are left as they are before redoing.
			TrimRuns = false;
    }

    #endregion

    #region Public

    /// <inheritdoc />
    public void Update() {
      // On a change of history the handler is moved from the old one to the new one, so only one
      // history raises updates.
      // With no editor the handler is only taken off the old history.
      if (RichTextBox?.DocumentHistory != _documentHistory) {
        if (_documentHistory != null)
          _documentHistory.HistoryChanged -= OnHistoryChanged;
        _documentHistory = RichTextBox?.DocumentHistory;
        if (_documentHistory != null)
          _documentHistory.HistoryChanged += OnHistoryChanged;
      }
      // Enabled follows CanRedo, so the button greys out once there is nothing left to redo.
      IsEnabled = _documentHistory != null && _documentHistory.CanRedo;
    }

    #endregion

    #region Private methods

    private void OnHistoryChanged(object sender, EventArgs e) {
      Update();
    }

    #endregion

    ///<inheritdoc/>
    protected override void Do(C1TextRange range) {
      // The range is unused; redo works on the editor's whole history.
      RichTextBox.DocumentHistory.Redo();
    }
  }
}
