/*
 * Carries a requested long name and its NameEditStatus as two readonly fields exposed through
 * getters.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class LongNameSetValueEventArgs : ValueEventArgs
    {
        public LongNameSetValueEventArgs(string name, NameEditStatus status)
        {
            m_longNameEditStatus = status;
            m_longName = name;
        }

        // Protobuf
        public LongNameSetValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        private readonly NameEditStatus m_longNameEditStatus;

        /// <summary>
        /// Empty for the parameterless constructor; the two-argument constructor stores the name as
        /// given, including null.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private readonly string m_longName = "";

        public NameEditStatus LongNameEditStatus
        {
            get { return m_longNameEditStatus; }
        }

        public string LongName
        {
            get { return m_longName; }
        }
    }
}
