/*
 * Pairs a get-only IChannelSwitchesVm, ChannelSwitches, with an LedAssignerControlViewModel named
 * ChannelSwitchesEnabled.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasChannelSwitches
    {
        IChannelSwitchesVm ChannelSwitches { get; }
        LedAssignerControlViewModel ChannelSwitchesEnabled { get; }
    }
}
