/*
 * Extends IHostsSerialConnection with the connection helper, a settable address and port, and a
 * string reporting whether connection is allowed.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante.IODevice;

    interface NodeListOutlineAttribute : IHostsSerialConnection
    {
        FormHelperOutlineAttribute LoadPaneAndReplacePage { get; }
        string ConnectionAddress { get; set; }
        int ConnectionPort { get; set; }
        string ConnectionAllowedDebugString { get; }
    }
}
