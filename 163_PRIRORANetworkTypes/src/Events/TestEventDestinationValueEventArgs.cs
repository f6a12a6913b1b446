/*
 * Command to test one destination of an event, carrying a single on/off flag beside the event and
 * destination ids; it mirrors the source test command but derives from the destination command
 * base.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class TestEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private bool m_on;

        public TestEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId, bool on)
            : base(eventUniqueId, destinationUniqueId)
        {
            m_on = on;
        }

        public TestEventDestinationValueEventArgs()
        {
        }

        public bool On
        {
            get
            {
                return m_on;
            }
        }
    }
}
