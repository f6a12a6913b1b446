/*
 * Declares three operations that each take a ComponentLayoutPaneSite message: two return bool, and
 * SortPlugin also takes a byte code.
 */
using System.Management;
using System.Media;
using System.Net.Sockets;

using PRIRORA.Severity;

using USBUtils;

namespace SyncCard
{
    interface EmulatorStreamPaneSite
    {
        bool ResolveConnection(ComponentLayoutPaneSite message);

        bool CopyEmulator(ComponentLayoutPaneSite message);

        ProjectTypePaneSite SortPlugin(ComponentLayoutPaneSite message, byte code);
    }
}
