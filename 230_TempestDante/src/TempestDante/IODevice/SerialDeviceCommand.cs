/*
 * Base holding the serial device driver that each subclass's commands act on.
 */
namespace PRIRORA.TempestDante.IODevice
{
  internal abstract class SerialDeviceCommand
  {
    protected readonly SelectionStreamActivityQueue device;

    protected SerialDeviceCommand(SelectionStreamActivityQueue device)
    {
      this.device = device;
    }
  }
}
