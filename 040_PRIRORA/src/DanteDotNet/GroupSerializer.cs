/*
 * Groups the pieces a caller needs together: the connection site and trace source, which are fixed
 * at construction, plus a ConMon client and per-network interface indices, which can be assigned
 * later.
 */
using System.Diagnostics;

using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.DanteDotNet
{
    internal sealed class GroupSerializer
    {
        public GroupSerializer( ConnectionSite devices, TraceSource traceSource )
        {
            Devices = devices;
            TraceSource = traceSource;
        }

        public ConnectionSite Devices { get; }

        public Client ConMonClient { get; set; }

        public TraceSource TraceSource { get; }

        public PRIRORA.DanteDotNet.PerNetworkResources<int> OsInterfaceIndices { get; set; }
    }
}
