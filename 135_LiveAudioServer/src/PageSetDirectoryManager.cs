/*
 * Supplies a fixed local host identity: a host named by LocalHostNameProvider with a constant
 * device ID and a "Live Console" classification, and a grouping ID "Local" with index 1. Both are
 * built once in the constructor.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class PageSetDirectoryManager : IProvidesLocalHost
    {
        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;

        public PageSetDirectoryManager()
        {
            this.hostGroupingId = new GroupingID("Local", new Index(1));
            // The host name is read once here, so a later change in the provider does not reach
            // LocalHost.
            this.localHost = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName,
                                      new DeviceID("12345"),
                                      new Classification("Live Console", false));
        }

        public Host LocalHost
        {
            get { return localHost; }
        }

        public GroupingID HostGroupingId
        {
        	get { return hostGroupingId; }
        }
    }
}
