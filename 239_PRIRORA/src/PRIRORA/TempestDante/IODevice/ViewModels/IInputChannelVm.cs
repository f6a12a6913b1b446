namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// An input channel of a device (the focus views and channel lists tell inputs from outputs by it).
  /// </summary>
  public interface IInputChannelVm : IChannelVm
  {
  }
}
