/*
 * Blocks automatic local ownership of a device while it is the target of a route transfer. It does
 * this by reading the RoutesTransferTarget published by the ITransfersRoutesUponReassignment part.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    ///   Inhibits auto-acquisition of a device when that device has been specified as a transfer target.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "MEF instantiated.")]
    [Export (typeof (IInhibitsAutomaticLocalOwnership))]
    internal sealed class TransferTargetOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        [ImportingConstructor]
        private TransferTargetOwnershipInhibitor (ITransfersRoutesUponReassignment transferer)
        {
            this.transferer = transferer;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership (Address address, OwnershipState state)
        {
            HostID? routesTransferTarget = this.transferer.RoutesTransferTarget;
            // Inhibits only when a target is set and its host ID equals the queried address's host
            // ID. The ownership state is not consulted, so with no transfer in progress every
            // address is allowed.
            return (routesTransferTarget.HasValue && (routesTransferTarget.Value == address.HostID));
        }

        private readonly ITransfersRoutesUponReassignment transferer;
    }
}
