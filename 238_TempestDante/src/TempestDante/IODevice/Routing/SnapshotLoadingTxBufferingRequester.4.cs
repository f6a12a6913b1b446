/*
 * Requests global Tx buffering while any snapshot loader is loading a snapshot. At construction it
 * copies every loader from the registry and subscribes to its loading-state changes. Each change
 * recomputes the requested state across all loaders, and RequestedStateChanged is raised only when
 * that state actually flips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
    {
        private bool requestedState;
        /// <summary>
        /// Loaders are captured once in the constructor; this instance does not track or subscribe
        /// to loaders that the registry returns later.
        /// </summary>
        private readonly List<SnapshotLoader> snapshotLoaders = new List<SnapshotLoader>();

        [ImportingConstructor]
        private SnapshotLoadingTxBufferingRequester(SnapshotLoaderRegistry snapshotLoaderRegistry)
        {
            foreach (var loader in snapshotLoaderRegistry.GetAllSnapshotLoaders())
            {
                snapshotLoaders.Add(loader);
                loader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
            }
        }

        public bool RequestedState
        {
            get => requestedState;
            private set
            {
                // Setting the same value returns early, so repeated loader events with no net
                // change raise no event.
                if (requestedState == value)
                    return;
                requestedState = value;

                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;

        private void OnRequestedStateChanged()
        {
            RequestedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HandleIsLoadingSnapshotChanged(object sender, EventArgs eventArgs)
        {
            // Requested while any loader is still loading.
            RequestedState = snapshotLoaders.Exists(loader => loader.IsLoadingSnapshot);
        }
    }
}
