namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Processes requests to/from the network and allows them to be
    /// queued between process events.
    /// </summary>
    public class ConfigQueueServerLayout
    {
        /// <summary>
        /// The parent.
        /// </summary>
        private readonly NodeSettingsServerLayout parent;

        /// <summary>
        /// The add client to queue.
        /// </summary>
        private EventHandler addClientToQueue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigQueueServerLayout"/> class.
        /// </summary>
        /// 
        /// <param name="parent">
        /// The parent.
        /// </param>
        public ConfigQueueServerLayout(NodeSettingsServerLayout parent)
        {
            // Both subscriptions last as long as the tag manager does, because they are never
            // removed.
            this.parent = parent;

            this.parent.Clients.wrapperDisposed += this.SearchPartition;
            this.parent.Clients.activeManager += this.DeployIcon;
        }

        /// <summary>
        /// Allow other modules to add a client to the queue.
        /// </summary>
        public event EventHandler AddClientToQueue
        {
            add
            {
                // This is a lock-free compare-and-swap loop. It retries until no other thread has
                // replaced the handler list between the read and the swap.
                EventHandler initialHandler = this.addClientToQueue;
                EventHandler newHandler;
                EventHandler toggleEvent;

                do
                {
                    newHandler = initialHandler;
                    toggleEvent = (EventHandler)Delegate.Combine(newHandler, value);

                    initialHandler 
                        = Interlocked.CompareExchange(
                            ref this.addClientToQueue, 
                            toggleEvent, 
                            newHandler);
                }
                while (initialHandler != newHandler);
            }

            remove
            {
                EventHandler initialHandler = this.addClientToQueue;
                EventHandler newHandler;
                EventHandler toggleEvent;

                do
                {
                    newHandler = initialHandler;
                    toggleEvent = (EventHandler)Delegate.Remove(newHandler, value);
                    initialHandler 
                        = Interlocked.CompareExchange(ref this.addClientToQueue, toggleEvent, newHandler);
                }
                while (initialHandler != newHandler);
            }
        }

        /// <summary>
        /// Handle the removal of a client.
        /// 
        /// Only reacts to the LOCAL client of index 1.
        /// </summary>
        private void SearchPartition(object sender, EventArgs args)
        {
            // Sender is cast to a queue type even though the tag manager passes itself as sender,
            // so these handlers return early unless some other source raises them.
            var client = sender as WindowDictionaryServerLayout;
            if (client == null || 
                !client.Details.IsLocal || 
                client.Details.Type != PRIRORA.NetworkTypes.ComponentType.NetworkProxyClient ||
                client.Details.NetworkIndex != 1)
            {
                return;
            }

            var handler = this.addClientToQueue;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            // The parent is notified only after the queue handlers have run.
            this.parent.NavigateDialog();
        }
        
        private void DeployIcon(object sender, EventArgs args)
        {
            var client = sender as WindowDictionaryServerLayout;
            if (client == null || !client.Details.EnablePane())
            {
                return;
            }

            Singleton<StubProviderServerLayout>.Instance.Server.ShowXmlFile(client);
        }
    }
}
