/*
 * Carries a list of IP settings entries as a serializable event payload and exposes it read-only.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Wraps the entire collection of IpSettings
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class IpSettingsListValueEventArgs : ValueEventArgs
    {
        public IpSettingsListValueEventArgs() : this (new List<IpSettingsValueEventArgs>())
        {
        }

        /// <summary>
        /// Stores the caller's list by reference, and AdapterSettingsData wraps that same list
        /// without copying, so a null list makes the getter throw.
        /// </summary>
        public IpSettingsListValueEventArgs(List<IpSettingsValueEventArgs> ipSettingsValueList)
        {
            m_ipSettingsValueList = ipSettingsValueList;
        }

        [ProtoMember(1)]
        [DataMember]
        private List<IpSettingsValueEventArgs> m_ipSettingsValueList;

        public IReadOnlyList<IpSettingsValueEventArgs> AdapterSettingsData { get { return m_ipSettingsValueList.AsReadOnly(); } }
    }
}
