using System;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Shared part, so every consumer sees one requested buffering state driven by all snapshot
    /// loaders.
    /// </summary>
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiskSettingsDatabaseEditor : IRequestsGlobalRenraTroTxBuffering
    {
        private bool requestedState;

        [ImportingConstructor]
        private DiskSettingsDatabaseEditor(SnapshotLoaderRegistry snapshotLoaderRegistry)
        {
            foreach (var loader in snapshotLoaderRegistry.GetAllSnapshotLoaders())
            {
                loader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
            }
        }

        public bool RequestedState
        {
            get => requestedState;
            private set
            {
                // Change event is raised only on an actual transition, so repeated identical
                // loader notifications are quiet.
                if (requestedState == value) return;

                requestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler? RequestedStateChanged;

        private void OnRequestedStateChanged()
        {
            RequestedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HandleIsLoadingSnapshotChanged(object? sender, EventArgs e)
        {
            var loader = (SnapshotLoader) sender;
            // The last loader to report wins; with several loaders, one finishing clears the
            // request even if another is still loading.
            RequestedState = loader.IsLoadingSnapshot;
        }
    }
}
