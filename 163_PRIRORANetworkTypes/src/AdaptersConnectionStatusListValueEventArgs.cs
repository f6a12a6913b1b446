/*
 * Carries a list of per-adapter connection status entries as a serializable event payload for both
 * protobuf-net and DataContract serialization, and gives readers only a read-only view of it.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Wraps the entire collection of adapter connection statuses
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class AdaptersConnectionStatusListValueEventArgs : ValueEventArgs
    {
        public AdaptersConnectionStatusListValueEventArgs() : this(new List<AdapterConnectionStatusLedValueEventArgs>())
        {
        }

        /// <summary>
        /// Keeps the caller's list by reference, so later changes to that list show through
        /// AdaptersConnectionStatus.
        /// </summary>
        public AdaptersConnectionStatusListValueEventArgs(List<AdapterConnectionStatusLedValueEventArgs> adaptersConnectionStatus)
        {
            m_adaptersConnectionStatus = adaptersConnectionStatus;
        }

        [ProtoMember(1)]
        [DataMember]
        private List<AdapterConnectionStatusLedValueEventArgs> m_adaptersConnectionStatus;

        public IReadOnlyList<AdapterConnectionStatusLedValueEventArgs> AdaptersConnectionStatus { get { return m_adaptersConnectionStatus.AsReadOnly(); } }
    }
}
