/*
 * Inhibits automatic local ownership whenever the snapshot loader is loading a snapshot, whatever
 * address or ownership state is asked about; otherwise it does not inhibit.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace LiveAudioServer
{
	[Export(typeof(IInhibitsAutomaticLocalOwnership))]
	sealed class StoreTokenConditionInfo : IInhibitsAutomaticLocalOwnership
	{
		readonly SnapshotLoader snapshotLoader;

		[ImportingConstructor]
		StoreTokenConditionInfo(SnapshotLoader snapshotLoader)
		{
			this.snapshotLoader = snapshotLoader;
		}

		bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
		{
			return this.snapshotLoader.IsLoadingSnapshot;
		}
	}
}
