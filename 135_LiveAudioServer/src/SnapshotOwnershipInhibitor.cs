/*
 * Makes ownership logic hold off taking automatic local ownership while a snapshot is loading. The
 * address and state arguments are ignored. The answer depends only on
 * SnapshotLoader.IsLoadingSnapshot.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    sealed class SnapshotOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        private readonly SnapshotLoader snapshotLoader;

        [ImportingConstructor]
        private SnapshotOwnershipInhibitor(SnapshotLoader snapshotLoader)
        {
            this.snapshotLoader = snapshotLoader;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
        {
            // The answer is true for every device while loading and false otherwise.
            return this.snapshotLoader.IsLoadingSnapshot;
        }
    }
}
