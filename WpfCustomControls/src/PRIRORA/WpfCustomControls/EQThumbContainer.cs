using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The canvas of a plot on which its thumb boxes stand: the thumbs place their box by its
    /// left and top, and measure drags and pinches in its coordinates.
    /// </summary>
    public class EQThumbContainer : Canvas
    {
    }
}
