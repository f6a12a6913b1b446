/*
 * Carries one DateTime over the network and event bus; the parameterless constructor leaves
 * CurrentTime at default(DateTime) until a caller or deserializer sets it.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DateTimeEventArgs : ValueEventArgs
    {
        public DateTimeEventArgs(DateTime dateTime)
        {
            CurrentTime = dateTime;
        }
        public DateTimeEventArgs() {}

        [ProtoMember(1)]
        [DataMember]
        public DateTime CurrentTime { 
            get { return m_currentTime; }
            set { m_currentTime = value; }
        }
        
        private DateTime m_currentTime;
    }
}
