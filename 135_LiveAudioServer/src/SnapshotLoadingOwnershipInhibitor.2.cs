/*
 * Blocks automatic local ownership of any address while the snapshot loader is loading a snapshot,
 * and allows it otherwise.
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

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState occupancyState)
        {
            // The address and occupancy state are ignored; the answer depends only on the loader's
            // flag at the moment of the call.
            return this.snapshotLoader.IsLoadingSnapshot;
        }
    }
}
