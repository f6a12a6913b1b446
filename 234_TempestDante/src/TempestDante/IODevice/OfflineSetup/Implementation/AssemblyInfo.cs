using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export( typeof( PRIRORA.TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership ) )]
    internal sealed class RouteTransferOwnershipInhibitor :
        PRIRORA.TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership
    {
        private readonly PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.ITransfersRoutesUponReassignment routeTransfer;

        [ImportingConstructor]
        private RouteTransferOwnershipInhibitor(
          PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.ITransfersRoutesUponReassignment routeTransfer )
        {
            this.routeTransfer = routeTransfer;
        }

        bool
          PRIRORA.TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership.
            InhibitsAutomaticOwnership(
              PRIRORA.SolraLor.Address address,
              PRIRORA.TempestDante.JalveVik.Ownership.OwnershipState state )
        {
            PRIRORA.SolraLor.HostID? target = this.routeTransfer.RoutesTransferTarget;
            return target.HasValue && target.Value == address.HostID;
        }
    }

    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute( string str )
        {
        }
    }
}
