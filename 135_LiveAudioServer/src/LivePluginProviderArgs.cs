/*
 * Supplies a fixed local-host identity: a grouping id named "Local" with index 1, and a Host named
 * from the LocalHostNameProvider singleton with a constant device id and a "Live Console"
 * classification. Both are built once in the constructor, so the host name is read only when the
 * instance is created.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class LivePluginProviderArgs : IProvidesLocalHost
    {
        private readonly Host _localHost;
        private readonly GroupingID _hostGroupingId;

        public LivePluginProviderArgs()
        {
            _hostGroupingId = new GroupingID(
                "Local",
                new Index(1));
            _localHost = new Host(
                Singleton<LocalHostNameProvider>.Instance.LocalHostName,
                new DeviceID("12345"),
                new Classification("Live Console", false));
        }

        public Host LocalHost
        {
            get { return _localHost; }
        }

        public GroupingID HostGroupingId
        {
            get { return _hostGroupingId; }
        }
    }
}
