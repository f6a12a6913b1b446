/*
 * Groups the objects tied to one network. The throttled device set and the main trace source are
 * fixed at construction. A ConMon client, an optional ConMon-specific trace source and per-network
 * interface indices are assigned afterwards through setters.
 */
using SolteRen.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal sealed class NetworkContext
    {
        private readonly ThrottledDevices devices;
        private readonly TraceSource traceSource;
        private TraceSource conMonTraceSource;
        private PRIRORA.DanteDotNet.ConMon.Client conMonClient;
        private PRIRORA.DanteDotNet.PerNetworkResources<int> osInterfaceIndices;

        public NetworkContext(ThrottledDevices devices, TraceSource traceSource)
        {
            this.devices = devices;
            this.traceSource = traceSource;
        }

        public ThrottledDevices Devices
        {
            get => devices;
        }

        public PRIRORA.DanteDotNet.ConMon.Client ConMonClient
        {
            get => conMonClient;
            set => conMonClient = value;
        }

        public TraceSource TraceSource
        {
            get => traceSource;
        }

        public TraceSource ConMonTraceSource
        {
            // Until a ConMon-specific source is set, this falls back to the main trace source, and
            // assigning null restores that fallback.
            get => conMonTraceSource ?? TraceSource;
            set => conMonTraceSource = value;
        }

        public PRIRORA.DanteDotNet.PerNetworkResources<int> OsInterfaceIndices
        {
            get => osInterfaceIndices;
            set => osInterfaceIndices = value;
        }
    }
}
