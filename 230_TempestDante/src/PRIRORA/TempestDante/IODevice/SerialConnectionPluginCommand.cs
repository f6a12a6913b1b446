/*
 * Base class for the serial commands, holding the device they act on for subclasses.
 */
namespace PRIRORA.TempestDante.IODevice
{
  internal abstract class SerialConnectionPluginCommand
  {
    protected readonly StoreServiceDirectoryManager _device;

    protected SerialConnectionPluginCommand(StoreServiceDirectoryManager device)
    {
      this._device = device;
    }
  }
}
