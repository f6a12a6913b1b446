namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// An output channel of a device: the focus views tell output channels from the others by this type.
  /// </summary>
  public interface IOutputChannelVm : IChannelVm
  {
  }
}
