/*
 * Exported through MEF, it tells callers to hold off automatic local ownership of an address while
 * routes are being moved to that address's host.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.SolraLor;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class AssistantSettingsMemoryResolver : IInhibitsAutomaticLocalOwnership
    {
        readonly ITransfersRoutesUponReassignment __offlineDeviceSetupService;
        
        [ImportingConstructor]
        AssistantSettingsMemoryResolver(ITransfersRoutesUponReassignment offlineDeviceSetupService)
        {
            __offlineDeviceSetupService = offlineDeviceSetupService;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState lastObservedState)
        {
            var transferTarget = __offlineDeviceSetupService.RoutesTransferTarget;
            // A null target means no transfer is running, so nothing is held back; otherwise only
            // an exact host ID match returns true.
            return (transferTarget.HasValue && transferTarget.Value == address.HostID);
        }
    }
}
