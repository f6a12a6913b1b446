/*
 * Blocks automatic local ownership of any address, in any ownership state, for as long as the
 * snapshot loader reports a snapshot load in progress; the address and state arguments are not
 * consulted.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    [Export( typeof( IInhibitsAutomaticLocalOwnership ) )]
    internal sealed class SnapshotLoadingOwnershipInhibitor : IInhibitsAutomaticLocalOwnership
    {
        private readonly SnapshotLoader snapshotLoader;

        [ImportingConstructor]
        private SnapshotLoadingOwnershipInhibitor( SnapshotLoader snapshotLoader )
        {
            this.snapshotLoader = snapshotLoader;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership( Address address, OwnershipState state )
        {
            return snapshotLoader.IsLoadingSnapshot;
        }
    }
}
