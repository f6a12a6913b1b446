/*
 * Exposes three get-only LED switches, OwnAllUnownedGpos, OwnOrTakeAllGpos and
 * ReleaseAllOwnedGpos, matching the channel set in IHasOwnershipChannels.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Interfaces
{
    public interface IHasOwnershipGpos
    {
        LedSwitchAssignerControlViewModel OwnAllUnownedGpos { get; }
        LedSwitchAssignerControlViewModel OwnOrTakeAllGpos { get; }
        LedSwitchAssignerControlViewModel ReleaseAllOwnedGpos { get; }
    }
}
