/*
 * Exposes a get-only Switch property typed by the IChannelSwitchVm interface.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasChannelSwitch
    {
        IChannelSwitchVm Switch { get; }
    }
}
