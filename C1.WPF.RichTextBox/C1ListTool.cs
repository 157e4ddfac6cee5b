using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;
using System.Windows.Controls.Primitives;
using TextMarkerStyle = C1.WPF.RichTextBox.Documents.TextMarkerStyle;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// List tool.
    /// </summary>
    public class C1ListTool : C1ToggleButtonTool<TextMarkerStyle?>
    {
        /// <summary>
        /// Gets or sets the marker style.
        /// </summary>
        public TextMarkerStyle MarkerStyle { get; set; }

        /// <summary>
        /// Sets the value on a range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="value">The value.</param>
        protected override void SetValue(C1TextRange range, TextMarkerStyle? value)
        {
            // A null value means "not a list" and removes list formatting from the range.
            if (value == null)
                range.UndoList();
            else range.MakeList(value.Value);
        }

        /// <summary>
        /// Gets the value from a range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        protected override TextMarkerStyle? GetValue(C1TextRange range)
        {
            // Gives the shared marker style of every list in the range; it is null when the range
            // has no lists or its lists use different styles.
            var lists = range.Lists.ToList();
            var first = lists.Any() ? lists.First().MarkerStyle : (TextMarkerStyle?)null;

            foreach (var list in lists)
            {
                if (first != list.MarkerStyle)
                    return null;
            }
            return first;
        }

        /// <summary>
        /// Checking applies MarkerStyle, and unchecking passes null, which removes the list.
        /// </summary>
        protected override TextMarkerStyle? CheckedValue { get { return MarkerStyle; } }

        protected override TextMarkerStyle? UnCheckedValue { get { return null; } }
    }

    /// <summary>
    /// Bullets tool.
    /// </summary>
    public class C1BulletsTool : C1ListTool
    {
        public C1BulletsTool()
        {
            DefaultStyleKey = typeof(C1BulletsTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Paragraph_Bullets);
            // Sets the marker style applied when the button is checked.
            MarkerStyle = TextMarkerStyle.Disc;
        }
    }
}
