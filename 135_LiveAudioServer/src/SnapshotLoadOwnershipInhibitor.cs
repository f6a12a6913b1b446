/*
 * Exported as an IInhibitsAutomaticLocalOwnership that blocks automatic local ownership while the
 * imported snapshot loader reports that a snapshot load is in progress.
 */
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.JalveVik.Ownership;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class SnapshotLoadOwnershipInhibitor :
		IInhibitsAutomaticLocalOwnership
    {
		private readonly SnapshotLoader snapshotLoader;
		[ImportingConstructor]
		private SnapshotLoadOwnershipInhibitor(SnapshotLoader loader)
		{
			this.snapshotLoader = loader;
		}

		bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
		{
			// Address and state are ignored; only the loader's flag decides, and the same answer
			// applies to every address.
			return snapshotLoader.IsLoadingSnapshot;
		}
	}
}
