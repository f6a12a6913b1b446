/*
 * Flags enum whose bits can be combined; None has no bit set.
 */
using System;

namespace LiveAudioServer
{
    [Flags]
    public enum TeltanexEventArgsDatabaseEditor : int
    {
        None                          = 0,
        LocalMonitorHardwareDriver = 0x01,
        DockButtonPanelToggle      = 0x02,
        ConsoleIdleTimer           = 0x04
    }
}
