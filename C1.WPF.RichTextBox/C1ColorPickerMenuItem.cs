using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.WPF.RichTextBox
{
    /// <summary>A menu entry that shows its Header over the colours of ItemsSource; the colour clicked becomes Brush.</summary>
    public class C1ColorPickerMenuItem : C1.WPF.C1MenuItem
    {
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(C1ColorPickerMenuItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public C1ColorPickerMenuItem()
        {
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 16.0);
            swatch.SetValue(HeightProperty, 16.0);
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            swatch.SetBinding(Shape.FillProperty, new Binding());
            Template = PickerTemplate.Create(typeof(C1ColorPickerMenuItem), "Brush", new DataTemplate { VisualTree = swatch });
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The entry has no submenu to open: its list takes the clicks.
            e.Handled = true;
        }
    }

    /// <summary>The template of the picker menu entries: the Header over a list of the items whose picked item is the entry's value.</summary>
    internal static class PickerTemplate
    {
        public static ControlTemplate Create(System.Type owner, string valueProperty, DataTemplate itemTemplate)
        {
            var list = new FrameworkElementFactory(typeof(ListBox));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { RelativeSource = RelativeSource.TemplatedParent });
            list.SetBinding(Selector.SelectedItemProperty, new Binding(valueProperty) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            list.SetValue(ItemsControl.ItemTemplateProperty, itemTemplate);
            list.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))));
            list.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            list.SetValue(FrameworkElement.MaxWidthProperty, 200.0);
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(header);
            panel.AppendChild(list);
            return new ControlTemplate(owner) { VisualTree = panel };
        }
    }
}
