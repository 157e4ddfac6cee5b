// Stand-in for the outside base control library: a vertical menu list and its entries, built on
// the WPF menu item and separator.
using System.Windows.Controls;

namespace C1.WPF
{
    /// <summary>A vertical list of menu entries, as a drop-down's content.</summary>
    public class C1MenuList : ItemsControl
    {
        public C1MenuList()
        {
            // The entries share the widths of their icon and header columns.
            Grid.SetIsSharedSizeScope(this, true);
        }
    }

    /// <summary>A menu entry: Header, Icon and Click.</summary>
    public class C1MenuItem : MenuItem
    {
    }

    public class C1Separator : Separator
    {
    }
}
