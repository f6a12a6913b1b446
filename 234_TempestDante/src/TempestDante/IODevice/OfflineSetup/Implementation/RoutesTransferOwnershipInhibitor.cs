/*
 * Tells the ownership logic not to take local ownership of a device automatically while routes are
 * being transferred to it. The check reads RoutesTransferTarget from the imported
 * ITransfersRoutesUponReassignment on each call, so it follows the target as TransferRoutes sets
 * and clears it. The current ownership state passed in is not consulted.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class RoutesTransferOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        #region State

        private readonly ITransfersRoutesUponReassignment _offlineDeviceSetup;

        #endregion // State

        #region Constructor

        [ImportingConstructor]
        private RoutesTransferOwnershipInhibitor(ITransfersRoutesUponReassignment offlineDeviceSetup)
        {
            _offlineDeviceSetup = offlineDeviceSetup;   
        }

        #endregion // Constructor

        #region IInhibitsAutomaticLocalOwnership Implementation

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState currentOwnership)
        {
            var routesTransferTarget = _offlineDeviceSetup.RoutesTransferTarget;
            // A null target means no transfer is in progress, so nothing is inhibited; otherwise
            // only the address whose HostID equals the target is inhibited.
            return routesTransferTarget != null
                   && routesTransferTarget.Value == address.HostID;
        }

        #endregion // IInhibitsAutomaticLocalOwnership Implementation
    }
}
