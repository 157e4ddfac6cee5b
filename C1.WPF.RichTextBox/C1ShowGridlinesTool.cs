using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that indicates whether the table gridlines are visible.
	/// </summary>
	public class C1ShowGridlinesTool : C1ToggleButtonTool<bool>
	{
		/// <summary>
		/// One painter per tool instance; its presence in the box's painters is the gridline state
		/// itself, so no separate flag is kept.
		/// </summary>
		private C1GridlinesPainter _painter = new C1GridlinesPainter();

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ShowGridlinesTool" /> class.
		/// </summary>
		public C1ShowGridlinesTool()
		{
			DefaultStyleKey = typeof (C1ShowGridlinesTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_ShowGridlines);
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="value">The value.</param>
		protected override void SetValue(C1TextRange range, bool value)
		{
			// The Contains check keeps the painter from being added twice when true is set again.
			if (value && !RichTextBox.Painters.Contains(_painter))
			{
				RichTextBox.Painters.Add(_painter);
			}
			else if (!value)
			{
				// Removing a painter that is not in the list is assumed to be harmless, so no
				// check is made first.
				RichTextBox.Painters.Remove(_painter);
			}
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <returns></returns>
		protected override bool GetValue(C1TextRange range)
		{
			// Reads the state back from the painters list, so it stays right if the painter is
			// added or removed elsewhere.
			return RichTextBox.Painters.Contains(_painter);
		}

		/// <summary>
		/// Gets the value when the toggle button is checked.
		/// </summary>
		/// <value>The value.</value>
		protected override bool CheckedValue
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the value when the toggle button is unchecked.
		/// </summary>
		/// <value>The value.</value>
		protected override bool UnCheckedValue
		{
			get { return false; }
		}
	}
}
