namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.WelveZo.Device.TxBuffering;
    using PRIRORA.RoutingEngine.Snapshotting;

    /// <summary>
    /// This class handles marking of snapshot loading and the provisioning of notifications to clients interested in
    /// device snapshot loader.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class OutlineSettingsBuilderType : IRequestsGlobalRenraTroTxBuffering
    {
        /// <summary>
        /// Starts false. Until the loader first reports loading, no buffering is requested.
        /// </summary>
        private bool requestedState;

        [ImportingConstructor]
        private OutlineSettingsBuilderType(SnapshotLoader snapshotLoader)
        {
            // Subscription happens once, at construction. Being a shared part keeps a single
            // instance following the loader for its lifetime.
            snapshotLoader.IsLoadingSnapshotChanged += this.HandleIsLoadingSnapshotChanged;
        }

        /// <summary>
        /// Gets whether transmit buffering is requested, which is the case while a snapshot is loading.
        /// </summary>
        public bool RequestedState
        {
            get
            {
                return this.requestedState;
            }

            private set
            {
                // Repeated reports of the same loading state raise no event. RequestedStateChanged
                // fires only on a real transition.
                if (this.requestedState == value)
                {
                    return;
                }

                this.requestedState = value;
                this.OnRequestedStateChanged();
            }
        }

        /// <summary>
        /// Raised when <see cref="RequestedState"/> changes.
        /// </summary>
        public event EventHandler RequestedStateChanged;

        private void OnRequestedStateChanged()
        {
            var handler = this.RequestedStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void HandleIsLoadingSnapshotChanged(object sender, EventArgs e)
        {
            // The sender must be the SnapshotLoader, which holds when only the constructor's
            // subscription is used.
            this.RequestedState = ((SnapshotLoader)sender).IsLoadingSnapshot;
        }
    }
}
