using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// The drop-down content of <see cref="C1InsertSymbolTool"/> (its data context is the tool's
    /// Proxy): the Proxy's Items as a grid; the symbol clicked becomes the Proxy's Selection, which
    /// inserts it.
    /// </summary>
    public class C1InsertSymbolPanel : UserControl
    {
        public C1InsertSymbolPanel()
        {
            var list = new ListBox { Width = 8 * 28, FontSize = 14 };
            list.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            var symbol = new FrameworkElementFactory(typeof(TextBlock));
            symbol.SetBinding(TextBlock.TextProperty, new Binding());
            symbol.SetValue(WidthProperty, 20.0);
            symbol.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            list.ItemTemplate = new DataTemplate { VisualTree = symbol };
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath(ProxyProperty("ItemsProperty")) });
            // The symbol picked becomes the Proxy's Selection, which inserts it; the list's own
            // selection is cleared, so that the same symbol can be picked again.
            list.SelectionChanged += (s, e) =>
            {
                if (list.SelectedItem is char picked && DataContext is DependencyObject proxy)
                {
                    list.SelectedItem = null;
                    proxy.SetValue(ProxyProperty("SelectionProperty"), picked);
                }
            };
            Content = list;
        }

        // The Proxy's Items and Selection properties are private to it; the panel binds to Items
        // and sets Selection.
        private static DependencyProperty ProxyProperty(string field)
        {
            return (DependencyProperty)typeof(C1InsertSymbolTool.Proxy).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
    }
}
