/*
 * Internal contract extending IHostsSerialConnection with a settable address and port, a read-only
 * debug string and a SolutionSettingsMethodTree.
 */
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal interface TextFileMethodTree : IHostsSerialConnection
    {
        SolutionSettingsMethodTree OrderSelectionAndPublishLine { get; }
        string ConnectionAddress { get; set; }
        int ConnectionPort { get; set; }
        string ConnectionAllowedDebugString { get; }
    }
}
