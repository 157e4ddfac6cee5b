// Stand-in for the outside base control library: a drop-down built on the WPF controls. It shows
// its Header beside a toggle button; the button opens a popup that shows its Content.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace C1.WPF
{
    public class C1DropDown : HeaderedContentControl
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(C1DropDown),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public C1DropDown()
        {
            Template = CreateTemplate();
            Margin = new Thickness(1);
            // A click on a menu entry in the drop-down closes it.
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => IsDropDownOpen = false));
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        private static ControlTemplate CreateTemplate()
        {
            var isOpen = new Binding("IsDropDownOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };
            var button = new FrameworkElementFactory(typeof(ToggleButton));
            button.SetValue(ContentControl.ContentProperty, "\u25BE");
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetValue(UIElement.FocusableProperty, false);
            button.SetBinding(ToggleButton.IsCheckedProperty, isOpen);
            // While the popup is open the button takes no clicks, so the click that closes the
            // popup does not open it again.
            button.SetBinding(UIElement.IsHitTestVisibleProperty, new Binding("IsDropDownOpen") { RelativeSource = RelativeSource.TemplatedParent, Converter = new NotConverter() });
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
            var frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            frame.SetValue(Border.BorderBrushProperty, SystemColors.ControlDarkBrush);
            frame.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            frame.SetValue(Border.PaddingProperty, new Thickness(2));
            frame.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.IsOpenProperty, isOpen);
            popup.AppendChild(frame);
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(button);
            panel.AppendChild(popup);
            panel.AppendChild(header);
            return new ControlTemplate(typeof(C1DropDown)) { VisualTree = panel };
        }
    }

    internal class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
