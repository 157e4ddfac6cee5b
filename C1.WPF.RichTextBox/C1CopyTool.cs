/*
 * Toolbar button that copies the editor's selection to the clipboard. The range passed to Do is
 * ignored, and RichTextBox.ClipboardCopy does the work after the base click has trimmed the
 * selection's runs.
 */
using System.Windows;
using System.Windows.Controls;

using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Copy tool.
	/// </summary>
	public class C1CopyTool : C1ButtonTool
	{
		public C1CopyTool()
		{
			DefaultStyleKey = typeof(C1CopyTool);
			ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_Copy);
		}

		protected override void Do(C1TextRange range)
		{
			RichTextBox.ClipboardCopy();
		}
	}
}
