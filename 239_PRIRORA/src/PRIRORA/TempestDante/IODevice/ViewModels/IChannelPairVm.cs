/*
 * Groups two channel view models with a flag for whether the pair is enabled.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IChannelPairVm
  {
    IChannelVm First { get; }
    IChannelVm Second { get; }
    bool Enabled { get; }
  }
}
