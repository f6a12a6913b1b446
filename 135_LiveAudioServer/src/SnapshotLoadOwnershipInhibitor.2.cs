/*
 * Holds off automatic local ownership of Dante devices for as long as the snapshot loader reports
 * that a snapshot is loading.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer {
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class SnapshotLoadOwnershipInhibitor : IInhibitsAutomaticLocalOwnership {

        private readonly SnapshotLoader snapshotLoader;

        [ImportingConstructor]
        private SnapshotLoadOwnershipInhibitor(SnapshotLoader snapshotLoader) {
            this.snapshotLoader = snapshotLoader;
        }

        /// <summary>
        /// Address and state are ignored: during a load every request is inhibited, and outside a
        /// load none is.
        /// </summary>
        Boolean IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address , OwnershipState state) {
            return snapshotLoader.IsLoadingSnapshot;
        }
    }
}
