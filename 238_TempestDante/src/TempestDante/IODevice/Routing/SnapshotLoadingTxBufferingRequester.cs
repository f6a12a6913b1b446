/*
 * Exports a global Tx buffering request whose state is true while any snapshot loader from the
 * registry is loading a snapshot. The constructor takes the loaders once and subscribes to each
 * loader's loading change. Every change recomputes the state over all of them, and the event fires
 * only when the computed value flips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
    {
        private bool _requestedState;
        private EventHandler _requestedStateChanged;
        /// <summary>
        /// The list is filled only in the constructor, so loaders added to the registry afterwards
        /// are not watched.
        /// </summary>
        private readonly List<SnapshotLoader> _snapshotLoaders = new List<SnapshotLoader>();

        [ImportingConstructor]
        private SnapshotLoadingTxBufferingRequester(SnapshotLoaderRegistry snapshotLoaderRegistry)
        {
            foreach (SnapshotLoader snapshotLoader in snapshotLoaderRegistry.GetAllSnapshotLoaders())
            {
                _snapshotLoaders.Add(snapshotLoader);
                snapshotLoader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
            }
        }

        public bool RequestedState
        {
            get { return _requestedState; }
            private set
            {
                // Setting the same value again raises nothing, so loader changes that leave the
                // overall result unchanged are silent.
                if (_requestedState == value) return;
                _requestedState = value;
                RaiseRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged
        {
            add
            {
                // The handler is subscribed without a lock: it is combined into the current
                // delegate and published with CompareExchange, and the loop retries if another
                // thread replaced the field in between.
                EventHandler initialSnapshotLoadingMonitor;
                EventHandler currentSnapshotLoadingMonitor = _requestedStateChanged;
                do
                {
                    initialSnapshotLoadingMonitor = currentSnapshotLoadingMonitor;
                    var combinedSnapshotLoadingMonitor =
                        (EventHandler) Delegate.Combine(initialSnapshotLoadingMonitor, value);

                    currentSnapshotLoadingMonitor = Interlocked.CompareExchange(ref _requestedStateChanged,
                        combinedSnapshotLoadingMonitor,
                        initialSnapshotLoadingMonitor);
                } while (currentSnapshotLoadingMonitor != initialSnapshotLoadingMonitor);
            }
            remove
            {
                // This uses the same retry loop as add but removes the handler. Removing a handler
                // that was never subscribed leaves the delegate unchanged.
                EventHandler initialSnapshotLoadingMonitor;
                EventHandler currentSnapshotLoadingMonitor = _requestedStateChanged;
                do
                {
                    initialSnapshotLoadingMonitor = currentSnapshotLoadingMonitor;
                    var combinedSnapshotLoadingMonitor =
                        (EventHandler) Delegate.Remove(initialSnapshotLoadingMonitor, value);

                    currentSnapshotLoadingMonitor = Interlocked.CompareExchange(ref _requestedStateChanged,
                        combinedSnapshotLoadingMonitor,
                        initialSnapshotLoadingMonitor);
                } while (currentSnapshotLoadingMonitor != initialSnapshotLoadingMonitor);
            }
        }

        private void RaiseRequestedStateChanged()
        {
            // The field is copied to a local so that a concurrent unsubscribe cannot null it
            // between the check and the call.
            EventHandler requestedStateChanged = _requestedStateChanged;

            requestedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Example: with two loaders both loading, the first finishing keeps the state true and
        /// raises nothing. The second finishing turns it false and raises the event.
        /// </summary>
        private void HandleIsLoadingSnapshotChanged(object sender, EventArgs eventArgs)
        {
            // The state is requested while any watched loader is still loading.
            RequestedState = _snapshotLoaders.Any(snapshotLoader => snapshotLoader.IsLoadingSnapshot);
        }
    }
}
