/*
 * Base class for combo box tools that show and set one formatting value of the selection. When an
 * edit completes, the selection's runs are trimmed and the selected item is applied to every edit
 * range, all in one history group. Update works the other way: it reads the selection's value and
 * selects it in the list.
 */
using System.Windows;
using System.Windows.Controls;

using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;

namespace C1.WPF.RichTextBox
{
	/// Should be used as a base class for any tool that
	/// needs combobox behavior (with list of values)
	public abstract class C1ComboTool<T> : C1ComboBox, IUpdateableTool
	{
		#region RichTextBox DependencyProperty
		public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1ComboTool<T>));

		public C1RichTextBox RichTextBox
		{
			get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
			set { SetValue(RichTextBoxProperty, value); }
		}
		#endregion

		/// <summary>
		/// Set while Update selects a value, so that selecting it in code is not written back into
		/// the document.
		/// </summary>
		private bool _ignoreEdit;

		protected abstract void SetValue(C1TextRange range, T value);
		protected abstract T GetValue(C1TextRange range);
		protected abstract void SelectValue(T value);

		public C1ComboTool()
		{
			C1RichTextTool.Initialize(this, RichTextBoxProperty);
		}

		protected override void OnEditCompleted()
		{
			base.OnEditCompleted();

			var value = (T)SelectedItem;
			// The edit is skipped when the selected item is null or no editor is set.
			if (!_ignoreEdit && value != null && RichTextBox != null)
			{
				using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
				{
					var selection = RichTextBox.Selection;
					selection.TrimRuns();
					RichTextBox.Selection = selection;
					foreach (var range in selection.EditRanges)
					{
						SetValue(range, value);
					}
					RichTextBox.Focus();
				}
			}
		}

		#region IUpdateableTool Members

		public void Update()
		{
			_ignoreEdit = true;
			SelectValue(GetValue(RichTextBox.Selection));
			_ignoreEdit = false;
		}
		#endregion
	}
}
