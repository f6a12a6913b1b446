namespace PRIRORA.TempestDante.IODevice
{
  /// <summary>
  /// Base for the serial commands, holding the device they act on.
  /// </summary>
  internal abstract class OutlineSetDirectoryManager
  {
    protected readonly StoreServiceDirectoryManager _device;

    protected OutlineSetDirectoryManager(StoreServiceDirectoryManager device)
    {
      this._device = device;
    }
  }
}
