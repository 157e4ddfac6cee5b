using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Base of the colour tools: the drop-down shows the palette; a click on a colour sets it on
    /// each edit range of the selection, as one undo step. "None" sets no colour (null).
    /// </summary>
    public abstract class C1ColorTool : C1ToolbarDropDown
    {
        private static readonly IEnumerable _brushes = new[]
        {
            Colors.Black, Colors.White, Colors.Gray, Colors.Silver, Colors.DarkRed, Colors.Red, Colors.Orange, Colors.Yellow,
            Colors.Lime, Colors.Green, Colors.Cyan, Colors.Teal, Colors.Blue, Colors.Navy, Colors.Magenta, Colors.Purple,
        }.Select(c => (Brush)FreezeBrush(c)).ToList();

        public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1ColorTool));

        protected C1ColorTool()
        {
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            var palette = new WrapPanel { Width = 8 * 22 };
            foreach (Brush brush in Brushes)
            {
                palette.Children.Add(ColorButton(new Rectangle { Width = 16, Height = 16, Fill = brush, Stroke = System.Windows.Media.Brushes.Gray }, brush));
            }
            var none = ColorButton("None", null);
            none.Width = double.NaN;
            palette.Children.Add(none);
            Content = palette;
        }

        /// <summary>The palette: the colours offered.</summary>
        public static IEnumerable Brushes
        {
            get { return _brushes; }
        }

        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        protected abstract void SetValue(C1TextRange range, Brush brush);

        private Button ColorButton(object content, Brush brush)
        {
            var button = new Button { Content = content, Width = 22, Height = 22, Padding = new Thickness(0), Margin = new Thickness(0) };
            button.Click += (s, e) =>
            {
                IsDropDownOpen = false;
                if (RichTextBox != null)
                {
                    C1RichTextTool.SetOnEditRanges(RichTextBox, range => SetValue(range, brush));
                }
            };
            return button;
        }

        private static SolidColorBrush FreezeBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
