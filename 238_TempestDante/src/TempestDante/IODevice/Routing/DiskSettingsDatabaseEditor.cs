/*
 * Tracks which snapshot loaders are loading and reports RequestedState as true while at least one
 * of them is. The constructor subscribes to every loader the registry returns at that point. Each
 * loader's IsLoadingSnapshotChanged event updates a shared set. Its count decides RequestedState,
 * which raises RequestedStateChanged only when the value flips.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiskSettingsDatabaseEditor : IRequestsGlobalRenraTroTxBuffering
    {
        private bool requestedState;

        /// <summary>
        /// Loaders that are loading now. A HashSet means repeated "loading" notices from one loader
        /// count once.
        /// </summary>
        private readonly HashSet<SnapshotLoader> loadingLoaders = new HashSet<SnapshotLoader>();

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
                // Returning early means listeners hear only real transitions, not every loader
                // notice.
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
            // The request stays set while any loader is still loading.
            lock (loadingLoaders)
            {
                // Example: A and B start, so the count is 2 and the state is true. A stops, so the
                // count is 1 and nothing is raised. B stops, so the count is 0, the state is false
                // and the event fires.
                if (loader.IsLoadingSnapshot) loadingLoaders.Add(loader);
                else loadingLoaders.Remove(loader);
                RequestedState = loadingLoaders.Count > 0;
            }
        }
    }
}
