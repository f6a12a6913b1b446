/*
 * Supplies a MEF-exported rule that blocks automatic local ownership of any address whose host ID
 * equals the current route-transfer target; the ownership state argument is ignored.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Command;
using PRIRORA.TempestDante.IODevice.Configuration;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.TransferAgent;
using PRIRORA.TempestDante.IODevice.TransferNode.EdidTransferNode.IODeviceTransferAgent;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.OfflineSetup.Implementation {
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class 
        TransferTargetOwnershipInhibitor : IInhibitsAutomaticLocalOwnership 
    {

        /// <summary>
        /// MEF calls this private constructor and injects the route-transfer service.
        /// </summary>
        [ImportingConstructor]
        private TransferTargetOwnershipInhibitor( ITransfersRoutesUponReassignment routeTransfers )
        {
            this.routeTransfers = routeTransfers;
        }

        bool 
            IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership( Address address , OwnershipState ownershipState )
        {
            // Read once so that the null check and the comparison use the same value.
            var transferTarget = this.routeTransfers.RoutesTransferTarget;
            // With no transfer target set, no address is inhibited.
            return transferTarget.HasValue && transferTarget.Value == address.HostID;
        }
        readonly ITransfersRoutesUponReassignment routeTransfers;
    }
}
