/*
 * Declares one Update call that tools implement to refresh their state from the current rich text
 * box.
 */
using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
	public interface IUpdateableTool
	{
		void Update();
	}
}
