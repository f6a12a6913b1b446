using System;

namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// Monitors the touch screens through raw input, the path a front panel takes when
    /// Options.UsesRawTouchInput is set (then MultiTouchHandler makes no HID drivers and Windows
    /// delivers the touches itself): a hidden listener window registers for the touch screens' raw
    /// input, in the background too, and each touch it reports counts as user input, as a report of
    /// the HID driver does.
    /// </summary>
    public class RawInputTouch
    {
        /// <summary>
        /// Kept for the lifetime of this instance: the window receives WM_INPUT only while it exists
        /// </summary>
        private readonly RawInputListenerWindow m_listenerWindow;

        public RawInputTouch()
        {
            m_listenerWindow = new RawInputListenerWindow(this);
        }

        /// <summary>
        /// A WM_INPUT from a touch screen reached the listener window: the user is touching a screen
        /// </summary>
        /// <param name="lParam">the raw input handle of the message</param>
        public void ProcessRawInput(IntPtr lParam)
        {
            MultiTouchHandler.UserInputInactivityCounter?.ResetInactivityCount();
        }
    }
}
