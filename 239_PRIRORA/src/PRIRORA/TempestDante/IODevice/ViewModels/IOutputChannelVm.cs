namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// An output channel of a device (the focus views and channel lists tell outputs from inputs by it).
  /// </summary>
  public interface IOutputChannelVm : IChannelVm
  {
  }
}
