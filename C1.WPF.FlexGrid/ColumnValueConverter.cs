using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// Simple value converter that supports bi-directional conversions
    /// between local values and resource values.
    /// </summary>
    public class ColumnValueConverter : IEditValueConverter, IValueConverter
    {
        /// <summary>
        /// Stored value to display text; when set, ConvertBack only accepts entries found here.
        /// </summary>
        Dictionary<object, string> _dct;
        ICollection _values;
        bool _exclusive;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnValueConverter"/> class.
        /// </summary>
        public ColumnValueConverter()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnValueConverter"/> class.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public ColumnValueConverter(IDictionary dictionary)
        {
            // Display texts are stored with ToString so lookups compare strings.
            _dct = new Dictionary<object, string>();
            foreach (var key in dictionary.Keys)
                _dct[key] = dictionary[key].ToString();

            // enforce key match when converting back
            _exclusive = true;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnValueConverter"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="exclusive">if set to <c>true</c> [exclusive].</param>
        public ColumnValueConverter(ICollection values, bool exclusive)
        {
            _values = values;
            _exclusive = exclusive;
        }
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public ICollection Values
        {
            get { return _dct == null ? _values : _dct.Values; }
        }
        /// <summary>
        /// Gets a value indicating whether [exclusive].
        /// </summary>
        /// <value><c>true</c> if [exclusive]; otherwise, <c>false</c>.</value>
        public bool Exclusive
        {
            get { return _exclusive; }
        }


        #region IValueConverter members
        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // look up display value in dictionary
            if (targetType == typeof(string) || targetType == typeof(object))
            {
                // Values with no dictionary entry are shown unchanged.
                if (_dct != null && value != null && _dct.ContainsKey(value))
                    return _dct[value];
            }
            return value;
        }
        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            value = Lookup(value);

            // handle "object" target type
            var col = parameter as Column;
            // Columns of type object take the real type from the Column passed as the converter
            // parameter.
            if (targetType == typeof(object) && col != null)
                targetType = col.DataType;

            // handle dates in strict formats
            if (value is string && col != null && !string.IsNullOrEmpty(col.Format))
            {
                if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
                {
                    DateTime dt;
                    DateTimeStyles styles = DateTimeStyles.AllowLeadingWhite
                                    | DateTimeStyles.AllowTrailingWhite
                                    | DateTimeStyles.AllowInnerWhite
                                    | DateTimeStyles.AssumeLocal;
                    // With a column Format set, dates must match that format exactly; on failure
                    // the general type conversion below is tried.
                    if (DateTime.TryParseExact((string)value, col.Format, culture, styles, out dt))
                        return dt;
                }
            }

            // convert value to required type
            if (col != null && C1FlexGrid.TryChangeType(col, ref value))
                return value;
            
            // return string
            return value;
        }
        private object Lookup(object value)
        {
            // look up value in dictionary
            if (_dct != null && value != null)
            {
                var svalue = value.ToString();
                foreach (var key in _dct.Keys)
                {
                    // Display texts are matched before key texts, case-insensitively, so a text
                    // that equals both resolves to the key of the display match.
                    if (string.Equals(svalue, _dct[key], StringComparison.OrdinalIgnoreCase))
                        return key;
                }
                foreach (var key in _dct.Keys)
                {
                    if (string.Equals(svalue, key.ToString(), StringComparison.OrdinalIgnoreCase))
                        return key;
                }
                // Unmatched text throws so the binding reports a conversion error instead of
                // storing unknown values.
                throw new Exception("Value not found in converter dictionary.");
            }

            // look up value in list
            if (_values != null && _exclusive && value != null)
            {
                var svalue = value.ToString();
                foreach (var item in _values)
                {
                    if (item != null && string.Equals(svalue, item.ToString(), StringComparison.OrdinalIgnoreCase))
                        return item.ToString(); // to return original, non-enumerated values
                }
                throw new Exception("Value not found in converter value list.");
            }

            // value doesn't change or is not restricted
            return value;
        }

        #endregion
    }
}
