namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// A pair of input channels of a device: the focus views tell input pairs from the others by this type.
  /// </summary>
  public interface IInputChannelPairVm : IChannelPairVm
  {
  }
}
