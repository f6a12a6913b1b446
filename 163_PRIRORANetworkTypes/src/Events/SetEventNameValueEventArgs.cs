/*
 * Command that renames an event, pairing the event's unique id with the new name; the name is
 * stored as given, so null or empty names pass through unchecked.
 */
using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventNameValueEventArgs : EventCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private string m_newName;

        public SetEventNameValueEventArgs(int uniqueId, string newName)
            : base(uniqueId)
        {
            m_newName = newName;
        }

        public SetEventNameValueEventArgs()
        {
        }

        public string NewName
        {
            get
            {
                return m_newName;
            }
        }
    }
}
