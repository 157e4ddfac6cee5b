/*
 * Combo box tool for font size where the list works in points but the range stores pixels:
 * SetValue divides by 0.75 and SelectValue multiplies by it. Items come from a FontSizes binding,
 * and the private SizeConverter parses typed text into a number and formats numbers as
 * whole-number strings.
 */
using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System;
using System.Linq;
using System.Globalization;

namespace C1.WPF.RichTextBox
{
    public class C1FontSizeTool : C1ComboTool<double?>
    {
        public C1FontSizeTool()
        {
            DefaultStyleKey = typeof(C1FontSizeTool);
            SetBinding(ItemsSourceProperty, new Binding("FontSizes"));
            ItemConverter = new SizeConverter();
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_FontSize);
        }

        /// <summary>
        /// 12 points gives 12 / 0.75 = 16 pixels; a null value stays null through the lifted
        /// division.
        /// </summary>
        protected override void SetValue(C1TextRange range, double? value)
        {
            // Convert from points to pixels.
            range.FontSize = value / pixelsToPoints;
        }

        protected override double? GetValue(C1TextRange range)
        {
            return range.FontSize;
        }

        protected override void SelectValue(double? value)
        {
            // Pixels back to points, e.g. 16 px gives 12; SelectedItem is assigned only when the
            // point value differs from the current item.
            double? point = value * pixelsToPoints;
            if (!Equals(point, SelectedItem))
                SelectedItem = point;
        }

        #region Nested classes

        /// <summary>
        /// Points per pixel: 72 points per inch against 96 pixels per inch.
        /// </summary>
        private const double pixelsToPoints = 3.0 / 4.0;

        private class SizeConverter : TypeConverter
        {
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                double result;
                // Keeps only the digits and the decimal separator, so "12 pt" reads as 12 and "10.5"
                // or "10,5" as 10.5.
                var text = new string(value.ToString().ToCharArray().Where(c => Char.IsDigit(c) || c == '.' || c == ',').ToArray()).Replace(',', '.');
                // Text with more than one separator, e.g. "1.2.3", fails to parse and falls
                // through to the default size.
                if (Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    return result;

                // Text with no digits falls back to the font size of a new default run, in points.
                return new C1.WPF.RichTextBox.Documents.C1Run().FontSize * pixelsToPoints;
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // Only strings are produced: a null or non-double value shows as empty text, and a
                // double is rounded to a whole number, e.g. 10.5 shows as "10" because Math.Round
                // rounds halves to even.
                if (destinationType == typeof(string))
                {
                    if (value != null && value is double)
                        return Math.Round((double)value).ToString(CultureInfo.CurrentCulture);
                    else
                        return "";
                }
                // Any destination type other than string is refused.
                throw new NotSupportedException();
            }
        }

        #endregion
    }
}
