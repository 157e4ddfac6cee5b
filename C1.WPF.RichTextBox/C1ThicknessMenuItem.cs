/*
 * A menu entry that draws each value of its list as the number beside a black bar as tall as that
 * number, so the line weights can be seen before one is picked. The constructor builds that row
 * layout as a DataTemplate and passes it, with the property name "Thickness", to
 * PickerTemplate.Create, taking the result as the entry's template. Thickness starts at 1.0 and
 * binds two-way unless a binding says otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.WPF.RichTextBox
{
    /// <summary>A menu entry that shows its Header over the line weights of ItemsSource; the weight clicked becomes Thickness.</summary>
    public class C1ThicknessMenuItem : C1.WPF.C1MenuItem
    {
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(C1ThicknessMenuItem),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public C1ThicknessMenuItem()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding());
            text.SetValue(WidthProperty, 16.0);
            var line = new FrameworkElementFactory(typeof(Rectangle));
            line.SetValue(WidthProperty, 60.0);
            line.SetValue(Shape.FillProperty, Brushes.Black);
            // A Binding with no path uses the list value itself, so a weight of 3 gives a bar 3
            // units tall, and the text beside it shows the same value.
            line.SetBinding(HeightProperty, new Binding());
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            row.SetValue(WidthProperty, 190.0);
            row.AppendChild(text);
            row.AppendChild(line);
            Template = PickerTemplate.Create(typeof(C1ThicknessMenuItem), "Thickness", new DataTemplate { VisualTree = row });
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The entry has no submenu to open: its list takes the clicks.
            e.Handled = true;
        }
    }
}
