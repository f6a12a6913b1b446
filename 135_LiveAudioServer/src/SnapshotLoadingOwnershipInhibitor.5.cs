/*
 * Reports automatic local ownership as inhibited exactly while the snapshot loader is loading a
 * snapshot. The address and ownership state passed in play no part in the answer.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace LiveAudioServer
{
	[Export(typeof(IInhibitsAutomaticLocalOwnership))]
	internal sealed class SnapshotLoadingOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
	{
		private readonly SnapshotLoader snapshotLoader;

		[ImportingConstructor]
		private SnapshotLoadingOwnershipInhibitor(SnapshotLoader snapshotLoader)
		{
			this.snapshotLoader = snapshotLoader;
		}

		bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
		{
			return snapshotLoader.IsLoadingSnapshot;
		}
	}
}
