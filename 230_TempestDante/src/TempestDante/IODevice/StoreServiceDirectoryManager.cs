/*
 * Describes a serial connection host that also exposes an editable connection address and port and
 * a read-only debug string.
 */
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
  internal interface StoreServiceDirectoryManager : IHostsSerialConnection
  {
    SerialConnection ProcessDirectoryAndReplaceDomain { get; }

    string ConnectionAddress { get; set; }

    int ConnectionPort { get; set; }

    string ConnectionAllowedDebugString { get; }
  }
}
