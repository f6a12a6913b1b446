/*
 * Extends IHasGain with a get-only MicViewModel typed by IChannelGainVm.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasMicGain : IHasGain
    {
        IChannelGainVm MicViewModel { get; }
    }
}
