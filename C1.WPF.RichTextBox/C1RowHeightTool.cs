using C1.WPF.RichTextBox.Documents;
using System.Collections.Generic;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Represents a component that allows setting the height of a row or rows.
    /// </summary>
    public class C1RowHeightTool : C1LengthTool
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="C1RowHeightTool"/> class.
        /// </summary>
        public C1RowHeightTool()
        {
            // Each tool needs its own style key so its template is found by its type.
            DefaultStyleKey = typeof(C1RowHeightTool);
            // cannot set row height to variable length
            Units.Remove(C1LengthUnitType.Auto);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="value">The value.</param>
        protected override void SetValue(C1TextRange range, C1Length value)
        {
            // The height is applied to every table row the range covers.
            range.TableRowHeight = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        protected override C1Length? GetValue(C1TextRange range)
        {
            // Null is a valid result and reaches the base tool as "no single value", for example
            // when the selected rows differ or there is no table.
            return range.TableRowHeight;
        }
    }
}
