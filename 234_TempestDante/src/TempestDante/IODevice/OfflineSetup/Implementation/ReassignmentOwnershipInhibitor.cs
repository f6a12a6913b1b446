/*
 * Blocks automatic local ownership of the host that routes are currently being transferred to
 * during reassignment. It reads the transferrer's RoutesTransferTarget; an address whose HostID
 * equals that target is inhibited whatever its ownership state, and when no target is set nothing
 * is inhibited.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof (IInhibitsAutomaticLocalOwnership))]
    internal sealed class ReassignmentOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        private readonly ITransfersRoutesUponReassignment routesTransferrer;

        [ImportingConstructor]
        private ReassignmentOwnershipInhibitor(ITransfersRoutesUponReassignment routesTransferrer)
        {
            this.routesTransferrer = routesTransferrer;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState)
        {
            var transferTarget = routesTransferrer.RoutesTransferTarget;
            // E.g. while TransferRoutes holds target host H, an address on H yields true; once its
            // finally block clears the target, the same address yields false.
            return transferTarget.HasValue && transferTarget.Value == address.HostID;
        }
    }
}
