/*
 * Combo box tool for the font family of the range: items come from a FontFamilies binding, and
 * GetValue and SetValue read and write range.FontFamily. Item text comes from a private
 * TypeConverter that gets a family's display name through FontFamilyConverter. It also caches each
 * name so the name can be turned back into the same FontFamily object.
 */
using System.Windows.Media;
using C1.WPF.RichTextBox.Documents;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System;
using System.Globalization;
using System.Linq;

namespace C1.WPF.RichTextBox
{
    public class C1FontFamilyTool : C1ComboTool<FontFamily>
    {
        public C1FontFamilyTool()
        {
            DefaultStyleKey = typeof(C1FontFamilyTool);
            DefaultFont = new FontFamily("Lucida Grande");
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Font_Font);
            // A binding with no Source resolves against the DataContext, which must expose a
            // FontFamilies property for the list to fill.
            SetBinding(ItemsSourceProperty, new Binding("FontFamilies"));
            ItemConverter = new FontFamilyStringConverter();
        }

        public FontFamily DefaultFont
        {
            get;
            set;
        }

        protected override FontFamily GetValue(C1TextRange range)
        {
            return range.FontFamily;
        }

        protected override void SetValue(C1TextRange range, FontFamily value)
        {
            range.FontFamily = value;
        }

        protected override void SelectValue(FontFamily value)
        {
            SelectedItem = value;
        }

        #region Nested classes

        private class FontFamilyStringConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (value != null)
                {
                    // Delegates to the global converter, which gives null for a non-FontFamily
                    // value or a non-string destination, so nothing is cached then.
                    var result = new FontFamilyConverter().Convert(value, destinationType, null, null);
                    if (result != null)
                    {
                        // Keyed by the display name so ConvertFrom can return the original object;
                        // a later family with the same name overwrites the earlier entry.
                        _cache[result] = value;
                        return result;
                    }
                }
                return null;
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                object result;
                // A name never produced by ConvertTo gives null, as TryGetValue leaves result at
                // its default.
                _cache.TryGetValue(value, out result);
                return result;
            }

            /// <summary>
            /// Per-converter map from display name to FontFamily; entries are only added or
            /// overwritten, never removed.
            /// </summary>
            private Dictionary<object, object> _cache
                = new Dictionary<object, object>();
        }

        #endregion
    }

    #region Global converters

    public class FontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fontFamily = value as FontFamily;
            if (targetType == typeof(string) && fontFamily != null)
                return fontFamily.ToString().Split('#').LastOrDefault();

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter: converting back always gives null.
            return null;
        }
    }

    #endregion
}
