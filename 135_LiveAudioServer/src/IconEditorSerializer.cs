/*
 * MEF part that blocks automatic local ownership while a snapshot is loading; the device id and
 * ownership state are not used, only the loader's IsLoadingSnapshot flag at the moment of the
 * call.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace LiveAudioServer
{
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class IconEditorSerializer : IInhibitsAutomaticLocalOwnership
    {
        private readonly SnapshotLoader _snapshotLoader;

        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private IconEditorSerializer(SnapshotLoader snapshotLoader)
        {
            _snapshotLoader = snapshotLoader;
        }

        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(PRIRORA.SolraLor.Address owningDeviceId, PRIRORA.TempestDante.JalveVik.Ownership.OwnershipState ownershipState)
        {
            return _snapshotLoader.IsLoadingSnapshot;
        }
    }
}
