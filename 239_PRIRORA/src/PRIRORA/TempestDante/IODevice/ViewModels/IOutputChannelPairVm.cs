namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// A pair of output channels of a device.
  /// </summary>
  public interface IOutputChannelPairVm : IChannelPairVm
  {
  }
}
