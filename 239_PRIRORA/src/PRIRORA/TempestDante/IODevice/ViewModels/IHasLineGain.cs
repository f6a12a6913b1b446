/*
 * Extends IHasGain with a get-only LineViewModel typed by IChannelGainVm.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasLineGain : IHasGain
    {
        IChannelGainVm LineViewModel { get; }
    }
}
