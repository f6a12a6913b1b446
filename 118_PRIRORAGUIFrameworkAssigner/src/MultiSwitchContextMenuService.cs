using System.Windows;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The style of the menu a held MultiLedSwitchHoldButtonView opens: ContextMenuStyle, set on the
    /// button, styles that menu (none keeps the default style); ContextMenuStyleKey is the resource
    /// key under which views look up the style to set.
    /// </summary>
    public static class MultiSwitchContextMenuService
    {
        public static readonly object ContextMenuStyleKey =
            new ComponentResourceKey(typeof(MultiSwitchContextMenuService), "ContextMenuStyle");

        public static readonly DependencyProperty ContextMenuStyleProperty =
            DependencyProperty.RegisterAttached("ContextMenuStyle", typeof(Style),
                typeof(MultiSwitchContextMenuService), new PropertyMetadata(null));
    }
}
