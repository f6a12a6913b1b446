/*
 * Declares an interface that extends IHostsSerialConnection with a settable address and port and a
 * debug string.
 */
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
  internal interface SelectionStreamActivityQueue : IHostsSerialConnection
  {
    BitmapDesignerActivityQueue AddMenuItemAndFindStore { get; }
    string ConnectionAddress { get; set; }
    int ConnectionPort { get; set; }

    string ConnectionAllowedDebugString { get; }
  }
}
