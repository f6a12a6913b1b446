/*
 * Command that sets whether an event is enabled, carrying the target flag next to the inherited
 * event id; after protobuf deserialization an absent flag reads as false, its default.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventEnabledValueEventArgs : EventCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private bool m_isEnabled;

        public SetEventEnabledValueEventArgs(int uniqueId, bool isEnabled)
            : base(uniqueId)
        {
            m_isEnabled = isEnabled;
        }

        public SetEventEnabledValueEventArgs()
        {
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
        }
    }
}
