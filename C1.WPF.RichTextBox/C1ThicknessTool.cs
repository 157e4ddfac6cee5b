/*
 * A caption-and-box tool whose subclasses decide only how a thickness is read from and written to
 * a text range. Update fills the box from the whole selection. Pressing Enter in the box runs
 * Apply, which parses the text, writes the result to each edit range inside a
 * DocumentHistoryGroup, and then gives the editor focus. Both do nothing while RichTextBox is
 * null.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Base of the thickness tools (margin, padding): a box with the selection's thickness as
    /// "left,top,right,bottom" (or one value for all sides, or "horizontal,vertical"); Enter sets
    /// the typed thickness on each edit range of the selection, as one undo step.
    /// </summary>
    public abstract class C1ThicknessTool : ContentControl, IUpdateableTool
    {
        public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1ThicknessTool));

        private readonly TextBox _value = new TextBox { Width = 80, VerticalContentAlignment = VerticalAlignment.Center };

        protected C1ThicknessTool()
        {
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            _value.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Apply();
                    e.Handled = true;
                }
            };
            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 2, 0) };
            // The caption shows the tool's own ToolTip, so setting ToolTip also names the box.
            label.SetBinding(TextBlock.TextProperty, new Binding("ToolTip") { Source = this });
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(label);
            panel.Children.Add(_value);
            Content = panel;
        }

        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        protected abstract Thickness GetValue(C1TextRange range);

        protected abstract void SetValue(C1TextRange range, Thickness value);

        public void Update()
        {
            if (RichTextBox == null)
                return;
            var t = GetValue(RichTextBox.Selection);
            // The box always gets four invariant-culture parts, so Apply can read them back in any
            // culture; a thickness of (4,0,4,0) shows as "4,0,4,0".
            _value.Text = string.Join(",", new[] { t.Left, t.Top, t.Right, t.Bottom }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        private void Apply()
        {
            if (RichTextBox == null)
                return;
            // Commas and spaces both separate, and empty parts are dropped, so "4, 2" gives two
            // parts; empty text gives none and reaches the final else.
            var parts = _value.Text.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            var v = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // A part that is not a number, or is negative as in "4,-1", ends Apply with the
                // document unchanged.
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) || v[i] < 0)
                    return;
            }
            Thickness thickness;
            // Two values are horizontal then vertical, so "4,2" gives left 4, top 2, right 4,
            // bottom 2; three values, or more than four, change nothing.
            if (v.Length == 1)
                thickness = new Thickness(v[0]);
            else if (v.Length == 2)
                thickness = new Thickness(v[0], v[1], v[0], v[1]);
            else if (v.Length == 4)
                thickness = new Thickness(v[0], v[1], v[2], v[3]);
            else
                return;
            using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
            {
                foreach (var range in RichTextBox.Selection.EditRanges)
                {
                    SetValue(range, thickness);
                }
                RichTextBox.Focus();
            }
        }
    }
}
