/*
 * Answers whether automatic local ownership is inhibited, returning true exactly while the
 * snapshot loader reports that a snapshot is loading.
 */
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.JalveVik.Ownership;
using System.ComponentModel.Composition;
namespace LiveAudioServer
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    sealed class SnapshotLoadingOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        private readonly SnapshotLoader snapshotLoader;
        [ImportingConstructor]
        private SnapshotLoadingOwnershipInhibitor(SnapshotLoader snapshotLoader)
        {
            this.snapshotLoader = snapshotLoader;
        }
        /// <summary>
        /// Address and state are ignored, so every device and every ownership state gets the same
        /// answer during a load.
        /// </summary>
        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
        {
            return this.snapshotLoader.IsLoadingSnapshot;
        }
    }
}
