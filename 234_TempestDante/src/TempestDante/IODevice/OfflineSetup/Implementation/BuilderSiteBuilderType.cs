/*
 * Tells the ownership logic to hold back automatic local ownership for the host that routes are
 * being transferred to. RoutesTransferTarget is read from the route-transfer service on every
 * call. When it is null nothing is inhibited; otherwise only an address whose HostID equals the
 * target is. The ownership state argument is not consulted.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[Export(typeof(IInhibitsAutomaticLocalOwnership))]
	internal sealed class BuilderSiteBuilderType : IInhibitsAutomaticLocalOwnership
	{
		private readonly ITransfersRoutesUponReassignment routesTransfer;

		[ImportingConstructor]
		private BuilderSiteBuilderType(ITransfersRoutesUponReassignment routesTransfer)
		{
			this.routesTransfer = routesTransfer;
		}

		bool PRIRORA.TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
		{
			HostID? target = this.routesTransfer.RoutesTransferTarget;
			if (target.HasValue)
			{
				return target.Value == address.HostID;
			}
			else
			{
				return false;
			}
		}
	}
}
