using C1.WPF.RichTextBox.Documents;
using C1.WPF;
using System;
using static C1.WPF.RichTextBox.C1RichTextTool;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.Toolbar;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox {

  /// <summary>
  /// Deletes the row(s), column(s) or the complete table containing the selection.
  /// </summary>
  /// <remarks>
  /// This tool presents a dropdown menu with the following contextual tools:
  /// <list type="bullet">
  ///   <item><description>DeleteCells</description></item>
  ///   <item><description>DeleteColumns</description></item>
  ///   <item><description>DeleteRows</description></item>
  ///   <item><description>DeleteTable</description></item>
  /// </list>
  /// </remarks>
  public class C1DeleteTableTool : C1ToolbarDropDown, IUpdateableTool {

		/// <summary>
		/// Gets or sets the associated rich text box.
		/// </summary>
		public C1RichTextBox RichTextBox
		{
			get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
			set { SetValue(RichTextBoxProperty, value); }
		}
		/// <summary>
		/// Identifies the <see cref="RichTextBox"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1DeleteTableTool));

		///<inheritdoc/>
		public C1DeleteTableTool() {
			// Initialize binds the editor and context, which this drop-down needs because it does
			// not inherit from the button tools.
			DefaultStyleKey = typeof(C1DeleteTableTool);
      C1RichTextTool.Initialize(this, RichTextBoxProperty);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_DeleteTable);
			// Menu order is cells, columns, rows, then the whole table.
			var stack = new C1MenuList();
			stack.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_DeleteTable_DeleteCells, r => r.DeleteCells()));
			stack.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_DeleteTable_DeleteColumns, r => r.DeleteColumns()));
			stack.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_DeleteTable_DeleteRows, r => r.DeleteRows()));
			stack.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_DeleteTable_DeleteTable, r => r.DeleteTable()));
			Content = stack;
		}

		C1MenuItem MenuItem(string header, Action<C1TextRange> action) {
      C1MenuItem result;
			(result = new C1MenuItem { Header = header }).Click += (s, e) => {
				if (RichTextBox != null) {
					// Grouping the history makes each delete a single undo step, even when it
					// changes many cells.
					using (new DocumentHistoryGroup(RichTextBox.DocumentHistory)) {
						action(RichTextBox.Selection);
						// Focus goes back to the editor so typing can go on after the menu is
						// used.
						RichTextBox.Focus();
					}
				}
      };
      return result;
		}

    #region IUpdateableTool

    /// <inheritdoc />
    public void Update() {
      // Enabled only when the selection allows deleting cells; every menu entry shares this one
      // state.
      IsEnabled = RichTextBox.Selection.CanDeleteCells();
    }

    #endregion
  }
}
