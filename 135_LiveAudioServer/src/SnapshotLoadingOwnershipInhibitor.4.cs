/*
 * Reports automatic local ownership as inhibited for as long as the snapshot loader says a
 * snapshot is being loaded.
 */
namespace LiveAudioServer {
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.Snapshotting;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     The projects LiveAudioServer module intentionally inhibits automatic local ownership while loading a project
    ///     snapshot.
    /// </summary>
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class SnapshotLoadingOwnershipInhibitor : IInhibitsAutomaticLocalOwnership {
        private readonly SnapshotLoader snapshotLoader;

        [ImportingConstructor]
        private SnapshotLoadingOwnershipInhibitor(SnapshotLoader snapshotLoader) {
            this.snapshotLoader = snapshotLoader;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState ownershipState) {
            // The address and ownership state are ignored, so every device is treated alike, and
            // the answer is read fresh on each call rather than cached.
            return this.snapshotLoader.IsLoadingSnapshot;
        }
    }
}
