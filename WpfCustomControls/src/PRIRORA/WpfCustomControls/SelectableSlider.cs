using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The slider of the faders: its template carries the track and the thumbs that the faders
    /// find and drag by touch or mouse.
    /// </summary>
    public class SelectableSlider : Slider
    {
    }
}
