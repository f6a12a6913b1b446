/*
 * Supplies the local host identity that startup registers: a Host named by LocalHostNameProvider
 * with a constant device ID and a "Live Console" classification, together with a "Local" grouping
 * ID at index 1.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class FileAttributeDriveConverter : IProvidesLocalHost
    {
        private readonly Host m_localHost;

        private readonly GroupingID m_hostGroupingId;

        public FileAttributeDriveConverter()
        {
            m_hostGroupingId = new GroupingID("Local", new Index(1));
            // The host name is read once here, so later changes to LocalHostNameProvider are not
            // reflected in LocalHost.
            m_localHost = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName, new DeviceID("12345"), new Classification("Live Console", false));
        }

        public Host LocalHost => m_localHost;

        public GroupingID HostGroupingId => m_hostGroupingId;
    }
}
