// Stand-in for the outside base control library: an editable combo box built on the WPF controls
// (a text box, a drop-down button and a popup list). ItemConverter turns items into the text
// shown and typed text back into an item; OnEditCompleted runs after each pick or typed entry.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace C1.WPF
{
    public class C1ComboBox : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(C1ComboBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(C1ComboBox), new PropertyMetadata(null, OnSelectedItemChanged));

        private readonly TextBox _text = new TextBox { BorderThickness = new Thickness(0), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly ListBox _list = new ListBox { MaxHeight = 300 };
        private readonly Popup _popup;
        private TypeConverter _itemConverter;
        private bool _syncing;

        public C1ComboBox()
        {
            _list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
            var itemText = new FrameworkElementFactory(typeof(TextBlock));
            itemText.SetBinding(TextBlock.TextProperty, new Binding { Converter = new ItemTextConverter(this) });
            _list.ItemTemplate = new DataTemplate { VisualTree = itemText };
            _list.SelectionChanged += (s, e) =>
            {
                if (!_syncing && _list.SelectedItem != null)
                {
                    _popup.IsOpen = false;
                    Complete(_list.SelectedItem);
                }
            };
            _popup = new Popup { Child = _list, StaysOpen = false, Placement = PlacementMode.Bottom, PlacementTarget = this };
            var button = new ToggleButton { Content = "\u25BE", Focusable = false };
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = _popup, Mode = BindingMode.TwoWay });
            // While the list is open the button takes no clicks, so the click that closes the list
            // does not open it again.
            button.SetBinding(IsHitTestVisibleProperty, new Binding("IsOpen") { Source = _popup, Converter = new NotConverter() });
            _popup.Opened += (s, e) => _list.MinWidth = ActualWidth;
            _text.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    CompleteText();
                    e.Handled = true;
                }
            };
            _text.LostKeyboardFocus += (s, e) => CompleteText();
            var panel = new DockPanel();
            DockPanel.SetDock(button, Dock.Right);
            panel.Children.Add(button);
            panel.Children.Add(_popup);
            panel.Children.Add(_text);
            Content = new Border { BorderBrush = SystemColors.ControlDarkBrush, BorderThickness = new Thickness(1), Child = panel };
            Margin = new Thickness(1);
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The chosen value; it need not be one of the items (a typed value).</summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>Converts an item to the text shown (ConvertTo string) and typed text to an item (ConvertFrom).</summary>
        public TypeConverter ItemConverter
        {
            get { return _itemConverter; }
            set
            {
                _itemConverter = value;
                _text.Text = ItemText(SelectedItem);
            }
        }

        /// <summary>Called after the user picked an item or typed a value.</summary>
        protected virtual void OnEditCompleted()
        {
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var combo = (C1ComboBox)d;
            combo._syncing = true;
            // A value that is not an item clears the list's selection; as SelectedItem it would be
            // refused, leaving the old item selected and not pickable again.
            combo._list.SelectedIndex = combo._list.Items.IndexOf(e.NewValue);
            combo._text.Text = combo.ItemText(e.NewValue);
            combo._syncing = false;
        }

        private void Complete(object value)
        {
            SelectedItem = value;
            OnEditCompleted();
        }

        private void CompleteText()
        {
            var text = _text.Text;
            if (text == ItemText(SelectedItem))
                return;
            var value = ItemConverter == null ? text : ItemConverter.ConvertFrom(null, CultureInfo.CurrentCulture, text);
            if (value == null)
                _text.Text = ItemText(SelectedItem);
            else
                Complete(value);
        }

        private string ItemText(object item)
        {
            if (item == null)
                return "";
            if (ItemConverter == null)
                return item.ToString();
            return ItemConverter.ConvertTo(null, CultureInfo.CurrentCulture, item, typeof(string)) as string ?? "";
        }

        private class ItemTextConverter : IValueConverter
        {
            private readonly C1ComboBox _combo;

            public ItemTextConverter(C1ComboBox combo)
            {
                _combo = combo;
            }

            public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                return _combo.ItemText(value);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
