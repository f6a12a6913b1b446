/*
 * Serializable payload holding a list of AutoSection entries for a channel copy.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class ChannelCopyParamsValueEventArgs : ValueEventArgs
    {
        public ChannelCopyParamsValueEventArgs(List<AutoSection> autoSections)
        {
            m_autoSections = autoSections;
        }

        public ChannelCopyParamsValueEventArgs()
        {
            m_autoSections = new List<AutoSection>();
        }
        [ProtoMember(1)]
        [DataMember]
        private List<AutoSection> m_autoSections;
        /// <summary>
        /// Returns the live list itself, so callers can add or remove entries and the change goes
        /// out with the next serialization.
        /// </summary>
        public List<AutoSection> AutoSections { get { return m_autoSections; } }
    }
}
