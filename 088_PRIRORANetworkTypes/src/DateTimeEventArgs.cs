/*
 * Carries one DateTime as a value event, serialised under both DataContract and protobuf field 1.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
// ReSharper disable InconsistentNaming

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A class to send a DateTime with.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class DateTimeEventArgs : ValueEventArgs
    {
        private DateTime m_currentTime;

        [DataMember]
        [ProtoMember(1)]
        public DateTime CurrentTime
        {
            get { return m_currentTime; }
            private set { m_currentTime = value; }
        }

        public DateTimeEventArgs(DateTime dateTime)
        {
            CurrentTime = dateTime;
        }

        /// <summary>
        /// Leaves CurrentTime at default(DateTime), which is DateTime.MinValue, until
        /// deserialisation sets it.
        /// </summary>
        public DateTimeEventArgs() { }
    }
}
