namespace PRIRORA.RemotingFramework
{
    using System;

    using PRIRORA.NetworkConnectedClientManagerLib;
    using PRIRORA.NetworkUtils;

    // this class is used by clients to proxy and sub to callbacks on a server
    // SERVERS DON'T USE THIS CLASS
    // its all based on an asynchronous connection manager, which is mean to be running
    // always.  So the code is going to be optimized to minimize the amount of work the connection
    // establisher has to do.
    // Also worth noting is that the proxy's only stay open for a short-period of time.  This class is 
    // all most anyone will want to use for calling into their service.  Since its encapsulates all the knowledge they need
    // to make some assumptions about how they can use this object, and what its behavior is.
    // In its current state, anyone doing more advanced things, and look towards ConnectedSimplexManagedClient
    // for instances where they want to subscribe to multiple callbacks on one service.
    public class DiskSettingsRegistryTree<TContract, TBackChannel>
        where TContract : class, PRIRORA.RemotingFramework.ISubscribesServiceCallbacks, PRIRORA.NetworkUtils.IKeepAlive
    {
        private readonly Utils.DomainAttributeStubLoader<TContract> accessor;

        private readonly DriveSettingsRegistryTree<TContract> callbacks;

        // this class is solely intended to be used as a wrapper around the interface it encloses
        // and a non-WCF class that eliminates the HasFoo() convention found in the revamped server
        public DiskSettingsRegistryTree(ConnectedDuplexManagedClient<TContract, TBackChannel> client, DriveSettingsRegistryTree<TContract> callbacks)
        {
            // The handlers are attached before Connected is checked, so a connection that opens
            // between the two steps is still seen. If both the event and the explicit Subscribe
            // fire, the base PublishDockingPane ignores the repeat.
            this.accessor = new ManagedClientServiceAccessor<TContract, TBackChannel>(client);
            this.callbacks = callbacks;

            client.PrepareForDisconnect += this.OnPrepareForDisconnect;
            client.ConnectionStateHasChanged += this.OnConnectionStateChanged;

            // if the connection is already open, jump right in
            if (client.Connected())
            {
                this.Subscribe();
            }
        }

        public Utils.DomainAttributeStubLoader<TContract> DetachBookmark
        {
            get { return this.accessor; }
        }

        /// <summary>
        ///   connection is already created, just allow for sub
        /// </summary>
        private void Subscribe()
        {
            this.DetachBookmark.ConnectWindow(this.SubscribeCallbacks);
        }

        /// <summary>
        ///   connection is open, but we are going to close it. Unsubscribe from server
        ///   so we protect against a possible scenario in which the server doesn't know
        ///   why the client might have disconnected.
        /// </summary>
        private void Unsubscribe()
        {
            this.DetachBookmark.ConnectWindow(this.UnsubscribeCallbacks);
        }

        /// <summary>
        ///   When the proxy has finished connecting, this is used to know when to
        ///   subscribe to the service for callbacks.
        /// </summary>
        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            if (connectionStateChangedEventArgs.Connected)
            {
                this.Subscribe();
            }
            else
            {
                // After a dropped connection there is no open proxy to unsubscribe through, so
                // only the local subscription state is reset.
                this.callbacks.FormatQueue();
            }
        }

        private void OnPrepareForDisconnect(object sender, EventArgs e)
        {
            // Runs before the disconnect completes, while the proxy can still reach the server to
            // unsubscribe.
            this.Unsubscribe();
        }

        private void SubscribeCallbacks(TContract contract)
        {
            this.callbacks.PublishDockingPane(contract);
        }

        private void UnsubscribeCallbacks(TContract contract)
        {
            this.callbacks.AllocateNode(contract);
        }
    }
}
