using PRIRORA.DanteDotNet.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Carries the shared device collection, trace source and ConMon client together so they can be
    /// passed around as one object.
    /// </summary>
    internal sealed class MenuItemOptions
    {
        private readonly ConfigLoader devices;

        /// <summary>
        /// Not readonly: the client is assigned after construction, so it may be null until then.
        /// </summary>
        private Client conMonClient;

        private readonly TraceSource traceSource;

        /// <summary>
        /// Holds os interface indices of devices inside configuration.
        /// </summary>
        private PRIRORA.DanteDotNet.PerNetworkResources<int> osInterfaceIndices;

        public MenuItemOptions(ConfigLoader devices, TraceSource traceSource)
        {
            this.devices = devices;
            this.traceSource = traceSource;
        }

        public ConfigLoader Devices => devices;

        public Client ConMonClient { get => conMonClient; set => conMonClient = value; }

        public TraceSource TraceSource => traceSource;

        /// <summary>
        /// Gets or sets os interface indices of devices inside configuration.
        /// </summary>
        public PRIRORA.DanteDotNet.PerNetworkResources<int> OsInterfaceIndices { get => osInterfaceIndices; set => osInterfaceIndices = value; }
    }
}
