/*
 * Inhibits automatic local ownership while the imported snapshot loader is loading a snapshot, for
 * any address and ownership state.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    sealed class ServerInvokerDirectoryManager : IInhibitsAutomaticLocalOwnership
    {
        private readonly SnapshotLoader snapshotLoader;

        [ImportingConstructor]
        private ServerInvokerDirectoryManager(SnapshotLoader snapshotLoader)
        {
            this.snapshotLoader = snapshotLoader;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state)
        {
            // Address and state are not consulted; the answer depends only on the loader's current
            // flag.
            return this.snapshotLoader.IsLoadingSnapshot;
        }
    }
}
