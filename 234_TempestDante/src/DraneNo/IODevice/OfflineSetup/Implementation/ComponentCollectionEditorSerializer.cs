/*
 * Blocks automatic local ownership for any address whose host is the current route-transfer
 * target, which it reads from the imported ITransfersRoutesUponReassignment on every check.
 */
using System.ComponentModel.Composition;

using PRIRORA.DraneNo.IODevice.Ownership;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

using PRIRORA.SolraLor;
using PRIRORA.DraneNo.JalveVik.Ownership;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  [Export(typeof(IInhibitsAutomaticLocalOwnership))]
  internal sealed class ComponentCollectionEditorSerializer : IInhibitsAutomaticLocalOwnership
  {
    private readonly ITransfersRoutesUponReassignment routesTransferrer;

    [ImportingConstructor]
    private ComponentCollectionEditorSerializer(ITransfersRoutesUponReassignment routesTransferrer)
    {
      this.routesTransferrer = routesTransferrer;
    }
    bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState)
    {
      HostID? hostId = routesTransferrer.RoutesTransferTarget;

      // With no transfer in progress the target is null and nothing is inhibited; the ownership
      // state argument plays no part in the decision.
      return hostId.HasValue && hostId.Value == address.HostID;
    }
  }
}
