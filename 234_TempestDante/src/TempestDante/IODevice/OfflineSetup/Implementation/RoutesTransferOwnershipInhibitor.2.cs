/*
 * Exported implementation of IInhibitsAutomaticLocalOwnership that reads RoutesTransferTarget from
 * the imported ITransfersRoutesUponReassignment. It reports that automatic local ownership is
 * inhibited for an address whose host is the target of a route transfer in progress, so ownership
 * is held back only for the duration of TransferRoutes.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Inhibits automatic local ownership of a device while routes are being transferred to it.
    /// </summary>
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class RoutesTransferOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        private readonly ITransfersRoutesUponReassignment routesTransferrer;

        /// <summary>
        /// Constructor for MEF.
        /// </summary>
        /// <param name="routesTransferrer"></param>
        [ImportingConstructor]
        private RoutesTransferOwnershipInhibitor(ITransfersRoutesUponReassignment routesTransferrer)
        {
            this.routesTransferrer = routesTransferrer;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState)
        {
            var transferTarget = routesTransferrer.RoutesTransferTarget;
            // The ownership state is not consulted. The answer is true only when a transfer is in
            // progress and its target host id equals the address's host id, and false whenever no
            // transfer is running.
            return transferTarget.HasValue && transferTarget.Value == address.HostID;
        }
    }
}
