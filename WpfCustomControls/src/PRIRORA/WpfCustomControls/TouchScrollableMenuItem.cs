using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A menu item of the screens' touch menus (written from its callers, 258's XY grid control's
    /// domain menus). Its callers set it up as any MenuItem (Header, Tag, IsChecked, Items,
    /// IsSubmenuOpen, Click, TouchUp); it adds no member of its own.
    /// </summary>
    public class TouchScrollableMenuItem : MenuItem
    {
    }
}
