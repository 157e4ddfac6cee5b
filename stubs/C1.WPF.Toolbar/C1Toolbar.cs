// Stand-in for the outside toolbar library: small working controls built on the WPF ones,
// so that a C1Toolbar lays out its tab items as tabs of labelled groups of tools.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace C1.WPF.Toolbar
{
    /// <summary>The toolbar: a tab control whose items are C1ToolbarTabItem.</summary>
    public class C1Toolbar : TabControl
    {
    }

    /// <summary>One tab of the toolbar; its content is a row of C1ToolbarGroup.</summary>
    [ContentProperty("Groups")]
    public class C1ToolbarTabItem : TabItem
    {
        private readonly StackPanel _panel = new StackPanel { Orientation = Orientation.Horizontal };

        public C1ToolbarTabItem()
        {
            Content = _panel;
        }

        public UIElementCollection Groups
        {
            get { return _panel.Children; }
        }
    }

    /// <summary>A labelled group of tools: the tools in a row with the Header below them.</summary>
    [ContentProperty("Items")]
    public class C1ToolbarGroup : HeaderedItemsControl
    {
        public C1ToolbarGroup()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            Margin = new Thickness(2, 0, 2, 0);
            Template = CreateTemplate();
        }

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            panel.AppendChild(header);
            panel.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, System.Windows.SystemColors.ControlDarkBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(2));
            border.AppendChild(panel);
            return new ControlTemplate(typeof(C1ToolbarGroup)) { VisualTree = border };
        }
    }

    /// <summary>A toolbar button; OnClick can be overridden by tools.</summary>
    public class C1ToolbarButton : Button
    {
        public C1ToolbarButton()
        {
            Margin = new Thickness(1);
        }
    }

    /// <summary>A toolbar toggle button.</summary>
    public class C1ToolbarToggleButton : ToggleButton
    {
        public C1ToolbarToggleButton()
        {
            Margin = new Thickness(1);
        }
    }
}
