/*
 * Drop-down tool whose menu changes the letter case of the selected text: lower case, upper case,
 * capitalized words or toggled case. Each menu entry runs its action on every edit range of the
 * selection inside one document history group. It then reselects the original span and returns
 * focus to the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;
using System.Windows.Controls.Primitives;


namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// ChangeCase tool.
	/// </summary>
	public class C1ChangeCaseTool : C1ToolbarDropDown
	{
        public C1ChangeCaseTool()
		{
			DefaultStyleKey = typeof(C1ChangeCaseTool);
			C1RichTextTool.Initialize(this, RichTextBoxProperty);
			ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_ChangeCase);

			var menu = new C1MenuList();
			menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_ChangeCase_LowerCase, r => r.ToLowercase()));
			menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_ChangeCase_UpperCase, r => r.ToUppercase()));
			menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_ChangeCase_CapitalizeEachWord, r => r.CapitalizeWords()));
			menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_ChangeCase_ToggleCase, r => r.ToggleCase()));
			Content = menu;
		}

		/// <summary>
		/// Builds one menu entry around the given action; a click does nothing when no RichTextBox
		/// is set.
		/// </summary>
		private C1MenuItem MenuItem(string header, Action<C1TextRange> action)
		{
			var mi = new C1MenuItem { Header = header };
			mi.Click += (s, e) =>
				{
					if (RichTextBox != null)
					{
						using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
						{
							// The offsets are captured before editing so the same span can be
							// selected again afterwards. For a selection from offset 10 to 25, the
							// new selection starts at 10 with length 15.
							var selStart = RichTextBox.Selection.Start.TextOffset;
							var selEnd = RichTextBox.Selection.End.TextOffset;
							var selection = RichTextBox.Selection;
							// The action runs once per edit range, so a selection made of several
							// ranges is changed piece by piece.
							foreach (var range in selection.EditRanges)
							{
								action(range);
							}
							// restore selection
							RichTextBox.Selection = new C1TextRange(RichTextBox.Document, selStart, selEnd - selStart);
							RichTextBox.Focus();
						}
					}
				};
			return mi;
		}

		#region RichTextBox DependencyProperty

		/// <summary>
		/// Identifies the RichTextBoxProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1ChangeCaseTool));

		/// <summary>
		/// Gets or sets the C1.WPF.RichTextBox.C1RichTextBox that should be used by the tool.
		/// </summary>
		/// <remarks>
		/// If present it will be used for viewing / editing document
		/// </remarks>
		public C1RichTextBox RichTextBox
		{
			get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
			set { SetValue(RichTextBoxProperty, value); }
		}
		#endregion
	}
}
