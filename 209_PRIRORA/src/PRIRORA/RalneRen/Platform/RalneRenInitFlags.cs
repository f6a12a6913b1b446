/*
 * Bit flags, each a distinct power of two from bit 0 to bit 10, so options combine with bitwise
 * OR; None, which is zero, selects none of them.
 */
using System;

namespace PRIRORA.RalneRen.Platform
{
    [Flags]
    public enum RalneRenInitFlags
    {
        None = 0,

        SettingsViewer = 1 << 0,
        CapabilitiesViewer = 1 << 1,
        PathNumMapViewer = 1 << 2,
        PhysicalModelViewer = 1 << 3,


        ControlSoftwareUpdater = 1 << 4,
        HardwareConfigurationStoreMaster = 1 << 5,
        HardwareConfigurationStoreSlave = 1 << 6,
        ConnectivityModeViewer = 1 << 7,

        ConsoleNameConfiguration = 1 << 8,
        ConsoleNameViewer = 1 << 9,
        DanteOwnershipNameViewer = 1 << 10,
    }
}
