/*
 * Event payload carrying a list of per-adapter IP settings for both serializers, exposed read-only
 * through AdapterSettingsData.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class IpSettingsListValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable
        {
            get { return false; }  // could be, but the payload is not.
        }

        [DataMember]
        [ProtoMember(1)]
        private List<IpSettingsValueEventArgs> m_ipSettingsValueList;

        public IpSettingsListValueEventArgs() : this(new List<IpSettingsValueEventArgs>())
        {
            // default
        }
        /// <summary>
        /// Stores the caller's list without copying it, so later changes the caller makes show
        /// through AdapterSettingsData.
        /// </summary>
        public IpSettingsListValueEventArgs(List<IpSettingsValueEventArgs> ipSettingsValueList)
        {
            m_ipSettingsValueList = ipSettingsValueList;
        }

        public IReadOnlyList<IpSettingsValueEventArgs> AdapterSettingsData
        {
            get
            {
                // AsReadOnly wraps the list rather than copying it.
                return m_ipSettingsValueList.AsReadOnly();
            }
        }
    }
}
