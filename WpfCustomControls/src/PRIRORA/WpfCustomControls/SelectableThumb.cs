using System.Windows.Controls.Primitives;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A thumb of a fader's slider template, which the fader moves from its own touch and mouse
    /// handlers.
    /// </summary>
    public class SelectableThumb : Thumb
    {
    }
}
