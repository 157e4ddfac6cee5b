using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Resources;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that allows setting the width of a table cell or column.
	/// </summary>
	public class C1TableWidthTool : C1LengthTool
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1TableWidthTool"/> class.
		/// </summary>
		public C1TableWidthTool()
		{
			DefaultStyleKey = typeof(C1TableWidthTool);
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <param name="value">The value.</param>
		protected override void SetValue(C1TextRange range, C1Length value)
		{
			// A range outside any table has no table; then the width is left unchanged.
			var table = range.Table;

			if (table != null)
			{
				table.Width = value;
			}
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="range">The range.</param>
		/// <returns></returns>
		protected override C1Length? GetValue(C1TextRange range)
		{
			var table = range.Table;

			// Null tells the base tool there is no value to show when the range is not in a table.
			return table != null ? table.Width : (C1Length?) null;
		}
	}
}
