using System.Windows;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// Tells whether a control is pressed (true) or let go (false), with DragRangeControl's
    /// IsPressedChanged.
    /// </summary>
    public class PressEventArgs : RoutedEventArgs
    {
        public PressEventArgs(RoutedEvent routedEvent, object source, bool pressState)
            : base(routedEvent, source)
        {
            PressState = pressState;
        }

        public bool PressState { get; private set; }
    }

    public delegate void PressEventHandler(object sender, PressEventArgs e);
}
