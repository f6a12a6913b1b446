/*
 * Builds a fixed description of the local host when constructed: a Host named by the
 * LocalHostNameProvider singleton with a hard-coded device ID and a classification, plus a local
 * grouping ID at index 1, both exposed read-only through IProvidesLocalHost.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class DeviceInfoMethodTree : IProvidesLocalHost
    {
        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;

        public DeviceInfoMethodTree()
        {
            this.hostGroupingId = new GroupingID("Local", new Index(1));

            this.localHost = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName, new DeviceID("12345"), new Classification("Live Console", false));
        }

        public Host LocalHost => this.localHost;
        public GroupingID HostGroupingId => this.hostGroupingId;
    }
}
