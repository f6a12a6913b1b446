/*
 * Supplies the local host identity through IProvidesLocalHost: one Host and one grouping ID, both
 * built in the constructor and returned unchanged by the two properties.
 */
namespace LiveAudioServer {
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    public class CommandServiceActivityQueue : IProvidesLocalHost
    {
        #region Data members
        readonly Host host;
        readonly GroupingID groupingId;
        #endregion

        #region Constructor
        public CommandServiceActivityQueue()
        {
            groupingId = new GroupingID("Local", new Index(1));
            // The host name is read from the configuration singleton once, at construction; the
            // device ID and classification are fixed values.
            host = new Host(Singleton<ConfigServiceActivityService>.Instance.LocalHostName, new DeviceID("12345"), new Classification("Live Console", false));
        }
        #endregion

        #region IProvidesLocalHost implementation
        public Host LocalHost { get { return host; } }
        public GroupingID HostGroupingId { get { return groupingId; } }
        #endregion
    }
}
