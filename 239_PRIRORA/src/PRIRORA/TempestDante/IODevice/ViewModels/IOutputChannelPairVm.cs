namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// A pair of output channels of a device: the focus views tell output pairs from the others by this type.
  /// </summary>
  public interface IOutputChannelPairVm : IChannelPairVm
  {
  }
}
