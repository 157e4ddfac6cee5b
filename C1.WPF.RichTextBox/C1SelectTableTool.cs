using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that allows selecting a table cell, row, column, or all table.
	/// </summary>
	public class C1SelectTableTool : C1ToolbarDropDown, IUpdateableTool
	{
		/// <summary>
		/// Gets or sets the RichTextBox.
		/// </summary>
		/// <value>The RichTextBox.</value>
		public C1RichTextBox RichTextBox
		{
			get { return (C1RichTextBox) GetValue(RichTextBoxProperty); }
			set { SetValue(RichTextBoxProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="RichTextBox"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RichTextBoxProperty =
				C1RichTextTool.RegisterProperty(typeof(C1SelectTableTool));

		/// <summary>
		/// Initializes a new instance of the <see cref="C1SelectTableTool" /> class.
		/// </summary>
		public C1SelectTableTool()
		{
			DefaultStyleKey = typeof (C1SelectTableTool);
			C1RichTextTool.Initialize(this, RichTextBoxProperty);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_SelectTable);

			// Each item maps the current selection to a wider range: its cell, its column, its row
			// or the whole table.
			var list = new C1MenuList();
			list.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_SelectTable_SelectCell, r => r.CellRange()));
			list.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_SelectTable_SelectColumn, r => r.ColumnRange()));
			list.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_SelectTable_SelectRow, r => r.RowRange()));
			list.Items.Add(MenuItem(C1_Silverlight_RichTextBox_Toolbar.Tools_SelectTable_SelectTable, r => r.TableRange()));

			Content = list;
		}

		/// <summary>
		/// Builds a menu item that, on click, replaces the selection with action applied to it.
		/// </summary>
		private C1MenuItem MenuItem(string header, System.Func<C1TextRange, C1TextRange> action)
		{
			var m = new C1MenuItem {Header = header};
			m.Click += (s, e) =>
			{
				// The box can be unset when the menu is clicked; then the click does nothing.
				if (RichTextBox != null)
				{
					RichTextBox.Selection = action(RichTextBox.Selection);
					// Focus returns to the editor so the new selection is shown and typing goes
					// into it.
					RichTextBox.Focus();
				}
			};
			return m;
		}

		/// <summary>
		/// Updates this tool.
		/// </summary>
		public void Update()
		{
			// Enabled by the same test used for deleting cells, so selecting table parts is
			// offered only where cells could be deleted.
			IsEnabled = RichTextBox.Selection.CanDeleteCells();
		}
	}
}
