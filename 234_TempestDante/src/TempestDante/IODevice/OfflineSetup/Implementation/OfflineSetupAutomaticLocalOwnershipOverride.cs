/*
 * Blocks automatic local ownership of a device while routes are being transferred to it. The
 * injected route-transfer component publishes the host currently receiving routes, and the check
 * compares that host with the host of the address in question.
 */
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[Export(typeof(IInhibitsAutomaticLocalOwnership))]
	internal sealed class OfflineSetupAutomaticLocalOwnershipOverride : IInhibitsAutomaticLocalOwnership
	{
		private readonly ITransfersRoutesUponReassignment routeTransfers;

		[ImportingConstructor]
		private OfflineSetupAutomaticLocalOwnershipOverride([Import] ITransfersRoutesUponReassignment routeTransfers)
		{
			this.routeTransfers = routeTransfers;
		}

		bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, PRIRORA.TempestDante.JalveVik.Ownership.OwnershipState ownershipState)
		{
			HostID? target = routeTransfers.RoutesTransferTarget;
			// When no transfer is running the target is null, so nothing is inhibited. The
			// ownership state argument plays no part in the decision.
			return target.HasValue && target.Value == address.HostID;
		}
	}
}
