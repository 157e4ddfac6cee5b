// Stand-in for the outside toolbar library: the toolbar's drop-down, the base control library's
// drop-down as a toolbar tool.

namespace C1.WPF.Toolbar
{
    public class C1ToolbarDropDown : C1.WPF.C1DropDown
    {
    }
}
