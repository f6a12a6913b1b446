using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' context menu. Its callers fill, place, open and close it as any ContextMenu
    /// (Items or ItemsSource, Placement, PlacementTarget, StaysOpen, IsOpen, Closed); it adds no
    /// member of its own.
    /// </summary>
    public class TouchContextMenu : ContextMenu
    {
    }
}
