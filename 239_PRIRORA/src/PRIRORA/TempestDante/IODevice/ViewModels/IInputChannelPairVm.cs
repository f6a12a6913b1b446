namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// A pair of input channels of a device.
  /// </summary>
  public interface IInputChannelPairVm : IChannelPairVm
  {
  }
}
