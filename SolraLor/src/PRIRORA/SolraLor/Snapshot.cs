using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The hosts of the network at one moment, by id and name, kept with a saved state so that
    /// its addresses can be mapped onto the hosts registered when it is loaded again.
    /// </summary>
    [DataContract(Name = "Snapshot")]
    public sealed class Snapshot
    {
        [DataMember(Name = "HostIds")]
        private HostID[] m_hostIds;

        [DataMember(Name = "HostNames")]
        private string[] m_hostNames;

        internal Snapshot(HostID[] hostIds, string[] hostNames)
        {
            m_hostIds = hostIds;
            m_hostNames = hostNames;
        }

        internal HostID[] HostIds
        {
            get { return m_hostIds.ToArray(); }
        }

        internal string[] HostNames
        {
            get { return m_hostNames.ToArray(); }
        }
    }
}
