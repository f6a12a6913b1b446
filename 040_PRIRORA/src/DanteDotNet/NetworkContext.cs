/*
 * Bundles the per-network objects that other code passes around: the request-queueing device set
 * and trace source fixed at construction, plus a connection-monitoring client and OS interface
 * indices that are assigned afterwards.
 */
namespace PRIRORA.DanteDotNet
{
    using System.Diagnostics;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Routing;

    internal sealed class NetworkContext
    {
        private readonly RequestQueueingDevices devices;
        private readonly TraceSource traceSource;
        private PRIRORA.DanteDotNet.PerNetworkResources<int> osInterfaceIndices;
        /// <summary>
        /// Null until the setter is called; there is no locking around either settable field.
        /// </summary>
        private Client conMonClient;

        public NetworkContext(RequestQueueingDevices devices, TraceSource traceSource)
        {
            this.devices = devices;
            this.traceSource = traceSource;
        }

        public RequestQueueingDevices Devices
        {
            get
            {
                return this.devices;
            }
        }

        public Client ConMonClient
        {
            get
            {
                return this.conMonClient;
            }

            set
            {
                this.conMonClient = value;
            }
        }

        public TraceSource TraceSource
        {
            get
            {
                return this.traceSource;
            }
        }

        /// <summary>
        /// Per-network OS interface indices; stays null until assigned.
        /// </summary>
        public PRIRORA.DanteDotNet.PerNetworkResources<int> OsInterfaceIndices
        {
            get
            {
                return this.osInterfaceIndices;
            }

            set
            {
                this.osInterfaceIndices = value;
            }
        }
    }
}
