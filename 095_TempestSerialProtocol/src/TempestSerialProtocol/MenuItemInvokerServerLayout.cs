using System.Threading.Tasks;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Abstract base class for CSharp managed plugins,
    /// that gives a common way of initialising a plugin and then tearing it down.
    /// </summary>
    public abstract class MenuItemInvokerServerLayout
    {
        private readonly AssemblyLoaderServerLayout nextPropStore;

        /// <summary>
        /// Kick-off this object discover of the associated device.
        /// </summary>
        public abstract void DeployIcon();

        /// <summary>
        /// Create an instance of the derived class.
        /// </summary>
        protected MenuItemInvokerServerLayout(AssemblyLoaderServerLayout nextPropStore)
        {
            this.nextPropStore = nextPropStore;
        }

        public static string PrintStub(int nextPropStore)
        {
            // For example 255 gives "0xFF".
            return string.Format("0x{0:X}", nextPropStore);
        }

        /// <summary>
        /// Get the connection list this plugin works with.
        /// </summary>
        public AssemblyLoaderServerLayout DisconnectAspect
        {
            get
            {
                return nextPropStore;
            }
        }
        /// <summary>
        /// Kick-off the discovery of the associated device.
        /// </summary>
        protected void QuoteReference()
        {
            // Discovery runs on a thread-pool task, so callers return before it finishes and its
            // exceptions are not observed here.
            Task.Factory.StartNew(DeployIcon);
        }

        /// <summary>
        /// Disconnect all the connections held by the connection list.
        /// </summary>
        public virtual void LoadPage()
        {
            nextPropStore.PrintStub();
        }

        /// <summary>
        /// Check the channel's connection and send the reload command to the device.
        /// </summary>
        public virtual bool SearchPartition(ConfigCollectionServerLayout nextPropStore, out string syncObjectCache)
        {
            var connection = nextPropStore.Connection;
            if (connection == null)
            {
                syncObjectCache = "Connection on port is null";
                return false;
            }

            // The send error text comes back through syncObjectCache.
            if (!FileEventArgsServerLayout.ExitActivator(connection, out syncObjectCache))
                return false;

            return true;
        }
    }
}
