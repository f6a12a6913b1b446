/*
 * Asks for a format change as a serialisable ValueEventArgs, holding the FormatId and a flag
 * saying whether to try to allocate DSP. It has value equality over both fields, and the hash code
 * combines the same two fields.
 */
using System.Text;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class SetFormatValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        readonly FormatId m_formatIdValue;

        [ProtoMember(2), DataMember]
        readonly bool m_attemptToAllocateDsp;

        /// <summary>
        /// The flag is true unless the caller passes false.
        /// </summary>
        public SetFormatValueEventArgs(FormatId formatId, bool attemptToAllocateDsp = true)
        {
            m_formatIdValue = formatId;
            m_attemptToAllocateDsp = attemptToAllocateDsp;
        }

        /// <summary>
        /// Both readonly fields keep their defaults here, so AttemptToAllocateDsp reads false
        /// unless deserialisation sets it.
        /// </summary>
        public SetFormatValueEventArgs()
        {
            //Deserialisation
        }

        public FormatId FormatIdValue { get { return m_formatIdValue; } }
        public bool AttemptToAllocateDsp { get { return m_attemptToAllocateDsp; } }

        /// <summary>
        /// Both instances must have the same runtime type, and both the format id and the DSP flag
        /// must match, so two requests for the same format that differ only in the flag are not
        /// equal.
        /// </summary>
        public bool Equals(SetFormatValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }
            return (m_formatIdValue.Equals(other.m_formatIdValue) && (m_attemptToAllocateDsp == other.m_attemptToAllocateDsp));
        }

        public override bool Equals(object obj)
        {
            if (this == obj) { return true; }
            return Equals(obj as SetFormatValueEventArgs);
        }

        public override int GetHashCode()
        {
            // Uses XOR of the two field hashes, so objects that are equal under Equals always get
            // the same hash code.
            return m_formatIdValue.GetHashCode() ^ m_attemptToAllocateDsp.GetHashCode();
        }

        public override string ToString()
        {
            // For example, a request with the flag set gives the base text, a space, the format
            // id, then " DSP: True".
            return new StringBuilder(base.ToString()).Append(" ").Append(m_formatIdValue).Append(" DSP: ").Append(m_attemptToAllocateDsp).ToString();
        }

        /// <summary>
        /// Shows only the format's Name and leaves out the DSP flag.
        /// </summary>
        public override string ToDisplayString()
        {
            return m_formatIdValue.Name;
        }
    }
}
