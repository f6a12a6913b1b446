using System;

namespace TempestSerialProtocol
{
    /// <summary>
    /// A device channel: a device and its connection.
    /// </summary>
    public class ConfigCollectionServerLayout
    {
        private readonly MethodInfoServerLayout nextPropStore;
        private DomainServiceServerLayout syncObjectCache;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigCollectionServerLayout(MethodInfoServerLayout nextPropStore)
        {
            this.nextPropStore = nextPropStore;
            // Starts with the device's current connection, which may be null.
            Connection = SearchPartition.SortReference;
        }

        /// <summary>
        /// Gets the connection associated with this channel
        /// </summary>
        public DomainServiceServerLayout Connection
        {
            get
            {
                return syncObjectCache;
            }

            private set
            {
                syncObjectCache = value;
            }
        }

        /// <summary>
        /// Gets the device associated with this channel.
        /// </summary>
        public MethodInfoServerLayout SearchPartition
        {
            get
            {
                return nextPropStore;
            }
        }

        /// <summary>
        /// Assign a connection to this channel.
        /// </summary>
        public void DeployIcon(DomainServiceServerLayout nextPropStore)
        {
            Connection = nextPropStore;
        }

        /// <summary>
        /// Close and release the connection.
        /// </summary>
        public void PrintStub()
        {
            try
            {
                // A null connection throws here and is caught, so the channel still ends with no
                // connection.
                Connection.CleanAddin();
            }
            catch (Exception)
            {
                Console.WriteLine("Disconnect can't close connection");
            }
            Connection = null;
        }

        public override string ToString()
        {
            return SearchPartition.ToString();
        }
    }
}
