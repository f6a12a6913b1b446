/*
 * Tells the ownership logic to hold off automatic local ownership of a device while routes are
 * being transferred to it. The check compares the address's host id with the transferrer's
 * RoutesTransferTarget, which is non-null only while a transfer is making routes. The ownership
 * state argument is not consulted.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class RouteTransferOwnershipInhibitor
        : IInhibitsAutomaticLocalOwnership
    {
        private readonly ITransfersRoutesUponReassignment routesTransferrer;

        [ImportingConstructor]
        private RouteTransferOwnershipInhibitor(ITransfersRoutesUponReassignment routesTransferrer)
        {
            this.routesTransferrer = routesTransferrer;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address,
                                                                      OwnershipState ownershipState)
        {
            HostID? routesTransferTarget = this.routesTransferrer.RoutesTransferTarget;

            // When no transfer is in progress the target is null, so nothing is inhibited.
            return routesTransferTarget != null && routesTransferTarget.Value == address.HostID;
        }
    }
}
