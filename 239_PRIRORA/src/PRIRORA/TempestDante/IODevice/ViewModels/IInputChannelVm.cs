namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// An input channel of a device: the focus views tell input channels from the others by this type.
  /// </summary>
  public interface IInputChannelVm : IChannelVm
  {
  }
}
