/*
 * Exposes three get-only LED switches for channel ownership: OwnAllUnownedChannels,
 * OwnOrTakeAllChannels and ReleaseAllOwnedChannels, matching the set in IHasOwnershipGpos.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasOwnershipChannels
    {
        LedSwitchAssignerControlViewModel OwnAllUnownedChannels { get; }
        LedSwitchAssignerControlViewModel OwnOrTakeAllChannels { get; }
        LedSwitchAssignerControlViewModel ReleaseAllOwnedChannels { get; }
    }
}
