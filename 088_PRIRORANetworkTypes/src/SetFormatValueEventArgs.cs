/*
 * Carries a request to set a format, with a flag for whether DSP allocation should be tried.
 * Equality, hash and ToString use both values, and the display text uses only the format name.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class SetFormatValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly FormatId m_formatIdValue;

        [DataMember]
        [ProtoMember(2)]
        private readonly bool m_attemptToAllocateDsp;

        public FormatId FormatIdValue { get { return m_formatIdValue; } }
        public bool AttemptToAllocateDsp { get { return m_attemptToAllocateDsp; } }

        /// <summary>
        /// DSP allocation is requested unless the caller passes false.
        /// </summary>
        public SetFormatValueEventArgs(FormatId formatId, bool attemptToAllocateDsp = true)
        {
            this.m_formatIdValue = formatId;
            this.m_attemptToAllocateDsp = attemptToAllocateDsp;
        }

        public SetFormatValueEventArgs()
            : base()
        { }


        /// <summary>
        /// Null and objects of another runtime type are never equal; otherwise the identifiers must
        /// be equal by FormatId's rules and the flags must match.
        /// </summary>
        public bool Equals(SetFormatValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.GetType() != this.GetType())
            {
                return false;
            }
            return (this.m_formatIdValue.Equals(other.m_formatIdValue)) && (this.m_attemptToAllocateDsp.Equals(other.m_attemptToAllocateDsp));
        }

        public override bool Equals(Object obj)
        {
            // Reference shortcut; the typed overload has no such check.
            if (obj == this)
            {
                return true;
            }
            return this.Equals(obj as SetFormatValueEventArgs);
        }


        public override int GetHashCode()
        {
            // The flag's hash is mixed in, so the same format with the opposite flag usually
            // hashes differently.
            return (this.m_formatIdValue.GetHashCode()) ^ (this.m_attemptToAllocateDsp.GetHashCode());
        }


        public override string ToString()
        {
            // FormatId("HD", 3) with the flag set appends "HD (3) DSP: True" after the base text.
            return new StringBuilder(base.ToString()).Append(" ").Append(this.m_formatIdValue).Append(" DSP: ")
                .Append(this.m_attemptToAllocateDsp).ToString();
        }

        public override string ToDisplayString()
        {
            // Only the format name is shown; the DSP flag is left out of the display text.
            return this.m_formatIdValue.Name;
        }
    }
}
