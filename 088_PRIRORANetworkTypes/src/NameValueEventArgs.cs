/*
 * Holds one long name with its NameEditStatus and defines value equality in which a Default status
 * makes the name text irrelevant. The cloning constructor copies an existing instance and can
 * override either field. Equals and GetHashCode apply the same rule, so equal instances always
 * hash alike.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class NameValueEventArgs : ValueEventArgs
    {
        // Protobuf
        public NameValueEventArgs()
        {
        }

        /// <summary>
        /// Each null argument falls back to the value in nameToClone. Because ?? reads nameToClone
        /// only for a null argument, nameToClone may be null when both overrides are given, and
        /// passing a null longName keeps the cloned name and cannot clear it.
        /// </summary>
        public NameValueEventArgs(NameValueEventArgs nameToClone, NameEditStatus? longNameEditStatus = null,
                                  string longName = null)
        {
            m_longNameEditStatus = longNameEditStatus ?? nameToClone.m_longNameEditStatus;
            m_longName = longName ?? nameToClone.m_longName;
        }

        public NameValueEventArgs(NameEditStatus longNameEditStatus, string longName)
        {
            m_longNameEditStatus = longNameEditStatus;
            m_longName = longName;
        }

        [DataMember]
        [ProtoMember(1)]
        private readonly NameEditStatus m_longNameEditStatus;

        /// <summary>
        /// Tag 3 is used and tag 2 is skipped; these numbers are part of the wire format and must
        /// stay as they are.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        private readonly string m_longName = "";

        public NameEditStatus LongNameEditStatus
        {
            get { return m_longNameEditStatus; }
        }

        public string LongName
        {
            get { return m_longName; }
        }

        /// <summary>
        /// Runtime types must match exactly, so subclasses are never equal. Example: with status
        /// Default, names "A" and "B" are equal; with any other status, instances are equal only
        /// when their names match ordinally.
        /// </summary>
        public bool Equals(NameValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            if (m_longNameEditStatus != other.m_longNameEditStatus)
                return false;

            return m_longNameEditStatus == NameEditStatus.Default ||
                   string.Equals(m_longName, other.m_longName, StringComparison.Ordinal);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;

            return Equals(obj as NameValueEventArgs);
        }

        /// <summary>
        /// Mixes the name into the hash only for a non-Default status, matching Equals, so two
        /// Default instances with different names always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = m_longNameEditStatus.GetHashCode();
            if (m_longNameEditStatus != NameEditStatus.Default)
            {
                hash ^= m_longName == null ? 0 : m_longName.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append(" \n");
            sb.Append("Long: Status=").Append(m_longNameEditStatus).Append(": \"").Append(m_longName).Append("\" \n");
            return sb.ToString();
        }

        public override string ToDisplayString()
        {
            return m_longName;
        }
    }
}
