/*
 * Supplies the local host identity. The constructor builds it once from the singleton local host
 * name, a fixed device id literal and a "Live Console" classification, together with the grouping
 * id "Local" at index 1. Both properties return these same instances on every call.
 */
namespace LiveAudioServer
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    public class ServerTypeConditionSet : IProvidesLocalHost
    {
        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;

        public ServerTypeConditionSet()
        {
            this.hostGroupingId = new GroupingID("Local", new Index(1));

            this.localHost = new Host(
                Singleton<LocalHostNameProvider>.Instance.LocalHostName,
                new DeviceID("12345"), new Classification("Live Console", false));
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
