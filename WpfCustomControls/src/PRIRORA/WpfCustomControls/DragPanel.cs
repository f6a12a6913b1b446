using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The panel that graphs' draggable points stand on, placed by their coordinates. The views
    /// built on it (118's theta pan manipulation views) use no member of its own.
    /// </summary>
    public class DragPanel : Canvas
    {
    }
}
