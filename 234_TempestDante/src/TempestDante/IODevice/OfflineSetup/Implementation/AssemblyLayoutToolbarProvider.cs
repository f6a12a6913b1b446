/*
 * Blocks automatic local ownership of devices on the host that routes are currently being
 * transferred to. The exported part holds the route-transfer service and, on each ownership check,
 * compares that service's current target with the host ID of the address being checked.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using IInhibitsAutomaticOwnership = PRIRORA.TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership;

    [Export(typeof(IInhibitsAutomaticOwnership))]
    internal sealed class AssemblyLayoutToolbarProvider : IInhibitsAutomaticOwnership
    {
        private readonly ITransfersRoutesUponReassignment routesTransfer;

        [ImportingConstructor]
        private AssemblyLayoutToolbarProvider(ITransfersRoutesUponReassignment routesTransfer)
        {
            this.routesTransfer = routesTransfer;
        }

        bool IInhibitsAutomaticOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
        {
            var target = routesTransfer.RoutesTransferTarget;
            // A null target means no transfer is in progress, so nothing is blocked.
            return target != null && target == address.HostID;
        }
    }
}
