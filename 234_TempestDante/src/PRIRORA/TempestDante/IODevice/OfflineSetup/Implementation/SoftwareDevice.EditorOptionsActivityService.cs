/*
 * Blocks automatic local ownership of an address only while routes are being transferred to that
 * address's host. It does this by comparing the transferrer's RoutesTransferTarget with the
 * address's HostID. With no target set, nothing is blocked, and the ownership state argument is
 * never consulted.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using SolraLor;
	using PRIRORA.TempestDante.JalveVik.Ownership;
	using System.ComponentModel.Composition;

	[Export(typeof(TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership))]
	internal sealed class EditorOptionsActivityService : TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership
	{
		private readonly ITransfersRoutesUponReassignment routesTransferrer;

		[ImportingConstructor]
		private EditorOptionsActivityService(ITransfersRoutesUponReassignment routesTransferrer)
		{
			this.routesTransferrer = routesTransferrer;
		}

		bool TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState)
		{
			var currentHostId = routesTransferrer.RoutesTransferTarget;
			return currentHostId != null && currentHostId.Value == address.HostID;
		}
	}
}
